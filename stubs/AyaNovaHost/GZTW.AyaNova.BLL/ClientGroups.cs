// Stand-in for the desktop client's ClientGroup collection (GZTW.AyaNova.BLL, can't be had): the data file's "ClientGroups" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ClientGroups : List<ClientGroup>
    {
        public static ClientGroups GetItems()
        {
            var list = new ClientGroups();
            list.AddRange(HostRecords.All<ClientGroup>("ClientGroups"));
            return list;
        }
    }
}
