// Stand-in for the desktop client's address object (GZTW.AyaNova.BLL, can't be had): a record's "GoToAddress" /
// "MailToAddress" entry; the global address id is the data file's "GlobalSettings"."GlobalAddressID".
using System;

namespace GZTW.AyaNova.BLL
{
    public class Address
    {
        public string FullAddress { get; set; } = "";
        public string DeliveryAddress { get; set; }
        public string City { get; set; }
        public string StateProv { get; set; }
        public string Country { get; set; }
        public string Postal { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public static Guid GlobalAddressID
        {
            get { return (Guid?)HostData.Section("GlobalSettings")["GlobalAddressID"] ?? Guid.Empty; }
        }
    }
}
