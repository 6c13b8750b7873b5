// Stand-in for the desktop client's client object (GZTW.AyaNova.BLL, can't be had): the data file's "ClientList"
// record {"ID", "Name", "Address", "Contact"}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Client
    {
        private string _contact;

        public string Name { get; private set; }
        public Address GoToAddress { get; private set; }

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

        public class Address
        {
            public string FullAddress { get; set; }
        }
    }
}
