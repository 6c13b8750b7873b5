// Stand-in for the desktop client's head office object (GZTW.AyaNova.BLL, can't be had): the data file's "HeadOffices" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class HeadOffice : BizObject
    {
        public string WebAddress { get; set; }
        public string AccountNumber { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Phone4 { get; set; }
        public string Phone5 { get; set; }
        public string ContractExpires { get; set; }
        public Guid ContractID { get; set; }
        public Address GoToAddress { get; set; } = new Address();
        public Address MailToAddress { get; set; } = new Address();

        public static HeadOffice GetItem(Guid id)
        {
            return HostRecords.Get<HeadOffice>("HeadOffices", id);
        }
    }
}
