// Stand-in for the desktop client's ClientNoteType collection (GZTW.AyaNova.BLL, can't be had): the data file's "ClientNoteTypes" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ClientNoteTypes : List<ClientNoteType>
    {
        public static ClientNoteTypes GetItems()
        {
            var list = new ClientNoteTypes();
            list.AddRange(HostRecords.All<ClientNoteType>("ClientNoteTypes"));
            return list;
        }
    }
}
