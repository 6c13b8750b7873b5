// Stand-in for the desktop client's ClientNote collection (GZTW.AyaNova.BLL, can't be had): the data file's "ClientNotes" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ClientNotes : List<ClientNote>
    {
        public static ClientNotes GetItems(Guid clientId)
        {
            var list = new ClientNotes();
            list.AddRange(HostRecords.All<ClientNote>("ClientNotes").Where(x => x.ClientID == clientId));
            return list;
        }
    }
}
