// Stand-in for the desktop client's client group (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "ClientGroups" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class ClientGroup
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
