// Stand-in for the desktop client's workorder item type (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "WorkorderItemTypes" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemType
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
