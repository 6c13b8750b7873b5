// Stand-in for the desktop client's user object (GZTW.AyaNova.BLL, can't be had): the signed-in user is the data
// file's "CurrentUser" {"ID", "Language"}; its type comes from that user's record in "Users"
// {"ID", "Name", "Type", "Active", "RegionID", "DispatchZoneID"}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class User
    {
        public Guid ID { get; set; }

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
