// Stand-in for the desktop client's ClientServiceRequest collection (GZTW.AyaNova.BLL, can't be had): the data file's "ClientServiceRequests" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ClientServiceRequests : List<ClientServiceRequest>
    {
        public static ClientServiceRequests GetItems()
        {
            var list = new ClientServiceRequests();
            list.AddRange(HostRecords.All<ClientServiceRequest>("ClientServiceRequests"));
            return list;
        }
    }
}
