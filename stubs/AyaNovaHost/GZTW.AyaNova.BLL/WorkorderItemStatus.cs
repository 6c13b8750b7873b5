// Stand-in for the desktop client's workorder item status (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "WorkorderItemStatuses" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemStatus : BizObject
    {
        public string Description { get; set; }
        public int ARGB { get; set; }
    }
}
