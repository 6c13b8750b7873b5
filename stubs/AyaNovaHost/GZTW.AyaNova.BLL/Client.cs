// Stand-in for the desktop client's client object (GZTW.AyaNova.BLL, can't be had): the data file's "ClientList"
// record {"ID", "Name", "Address", "Contact"}; GetItem reads the whole record (BizObject members, the fields below,
// "GoToAddress"/"MailToAddress" objects).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Client : BizObject
    {
        private string _contact;

        public Address GoToAddress { get; set; } = new Address();
        public Address MailToAddress { get; set; } = new Address();
        public bool BillHeadOffice { get; set; }
        public bool UsesBanking { get; set; }
        public Guid HeadOfficeID { get; set; }
        public Guid ContractID { get; set; }
        public Guid DispatchZoneID { get; set; }
        public Guid ClientGroupID { get; set; }
        public string TechNotes { get; set; }
        public string AccountNumber { get; set; }
        public string WebAddress { get; set; }
        public string PopUpNotes { get; set; }
        public string Contact { get; set; }
        public string ContactNotes { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Phone4 { get; set; }
        public string Phone5 { get; set; }
        public string ContractExpires { get; set; }

        public static Client GetItem(Guid id)
        {
            return HostRecords.Get<Client>("ClientList", id);
        }

        /// <summary>
        /// Unlike the client's own GetItemNoMRU, which loads the whole client, this stub fills only
        /// Name, the go-to address's full text and the contact text; every other member keeps its
        /// default.
        /// </summary>
        public static Client GetItemNoMRU(Guid id)
        {
            JToken r = HostData.Records("ClientList").FirstOrDefault(c => (Guid)c["ID"] == id);
            if (r == null)
                throw new ApplicationException("Client " + id + " not found");
            return new Client
            {
                Name = (string)r["Name"],
                GoToAddress = new Address { FullAddress = (string)r["Address"] ?? "" },
                _contact = (string)r["Contact"] ?? ""
            };
        }

        public string GetPrimaryContactDefaultContactInfo()
        {
            return _contact;
        }
    }
}
