// Stand-in for the desktop client's user object (GZTW.AyaNova.BLL, can't be had): the signed-in user is the data
// file's "CurrentUser" {"ID", "Language"}; its type comes from that user's record in "Users"
// {"ID", "Name", "Type", "Active", "RegionID", "DispatchZoneID"}; GetItem reads that whole record (BizObject members and
// the fields below). The administrator is the data file's "GlobalSettings"."AdministratorID".
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class User : BizObject
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmailAddress { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string PageAddress { get; set; }
        public string DefaultLanguage { get; set; } = "English";
        [JsonProperty("Type")]
        public UserTypes UserType { get; set; }
        public Guid VendorID { get; set; }
        public Guid ClientID { get; set; }
        public Guid HeadOfficeID { get; set; }
        public Guid DispatchZoneID { get; set; }
        public List<UserSkillAssigned> UserSkills { get; set; } = new List<UserSkillAssigned>();
        public List<UserCertificationAssigned> UserCertifications { get; set; } = new List<UserCertificationAssigned>();

        public static User GetItem(Guid id)
        {
            return HostRecords.Get<User>("Users", id);
        }

        public static Guid AdministratorID
        {
            get { return (Guid?)HostData.Section("GlobalSettings")["AdministratorID"] ?? Guid.Empty; }
        }

        public static bool CurrentUserIsAnAdministrator
        {
            get { return CurrentThreadUserID == AdministratorID; }
        }

        public static Guid CurrentThreadUserID
        {
            get { return (Guid?)HostData.Section("CurrentUser")["ID"] ?? Guid.Empty; }
        }

        public static string CurrentUserLanguage
        {
            get { return (string)HostData.Section("CurrentUser")["Language"] ?? ""; }
        }

        public static UserTypes CurrentUserType
        {
            get
            {
                JToken r = HostData.Records("Users").FirstOrDefault(u => (Guid)u["ID"] == CurrentThreadUserID);
                return r == null ? UserTypes.NonSchedulable : r["Type"].ToObject<UserTypes>();
            }
        }
    }
}
