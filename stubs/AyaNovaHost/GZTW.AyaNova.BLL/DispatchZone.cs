// Stand-in for the desktop client's dispatch zone (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "DispatchZones" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class DispatchZone
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
