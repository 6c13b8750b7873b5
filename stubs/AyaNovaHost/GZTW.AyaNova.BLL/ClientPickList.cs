// Stand-in for the desktop client's client pick list (GZTW.AyaNova.BLL, can't be had): the data file's
// "ClientList" records.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class ClientPickList : List<ClientPickList.ClientPickListInfo>
    {
        public static ClientPickList GetList()
        {
            var list = new ClientPickList();
            list.AddRange(HostRecords.All<ClientPickListInfo>("ClientList"));
            return list;
        }

        public struct ClientPickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }
    }
}
