// Stand-in for the desktop client's client service request object (GZTW.AyaNova.BLL, can't be had): the data file's "ClientServiceRequests" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class ClientServiceRequest : BizObject
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public string ClientRef { get; set; }
        public Guid ClientID { get; set; }
        public Guid UnitID { get; set; }
        public Guid WorkorderItemID { get; set; }
        public Guid RequestedBy { get; set; }
        public int Status { get; set; }
        public int Priority { get; set; }

        public static ClientServiceRequest GetItem(Guid id)
        {
            return HostRecords.Get<ClientServiceRequest>("ClientServiceRequests", id);
        }
    }
}
