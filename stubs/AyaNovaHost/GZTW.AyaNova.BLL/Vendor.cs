// Stand-in for the desktop client's vendor object (GZTW.AyaNova.BLL, can't be had): the data file's "Vendors" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Vendor : BizObject
    {
        public string Contact { get; set; }
        public string ContactNotes { get; set; }
        public string WebAddress { get; set; }
        public string AccountNumber { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Phone4 { get; set; }
        public string Phone5 { get; set; }
        public Address GoToAddress { get; set; } = new Address();
        public Address MailToAddress { get; set; } = new Address();
        public VendorTypes VendorType { get; set; }

        public static Vendor GetItem(Guid id)
        {
            return HostRecords.Get<Vendor>("Vendors", id);
        }
    }
}
