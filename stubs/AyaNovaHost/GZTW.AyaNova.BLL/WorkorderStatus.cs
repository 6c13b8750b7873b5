// Stand-in for the desktop client's workorder status (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "WorkorderStatuses" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderStatus : BizObject
    {
        public string Description { get; set; }
        public int ARGB { get; set; }
    }
}
