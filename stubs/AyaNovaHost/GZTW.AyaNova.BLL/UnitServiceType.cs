// Stand-in for the desktop client's unit service type (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "UnitServiceTypes" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class UnitServiceType
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
