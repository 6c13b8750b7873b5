// Stand-in for the members the desktop client's editable business objects share (GZTW.AyaNova.BLL, can't be had):
// filled from a data-file record; Custom0..Custom9 are "" when the record has none, as in the client.
using System;

namespace GZTW.AyaNova.BLL
{
    public abstract class BizObject
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; } = true;
        public string Notes { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public Guid RegionID { get; set; }
        public AssignedDocs Docs { get; set; } = new AssignedDocs();
        public string Custom0 { get; set; } = "";
        public string Custom1 { get; set; } = "";
        public string Custom2 { get; set; } = "";
        public string Custom3 { get; set; } = "";
        public string Custom4 { get; set; } = "";
        public string Custom5 { get; set; } = "";
        public string Custom6 { get; set; } = "";
        public string Custom7 { get; set; } = "";
        public string Custom8 { get; set; } = "";
        public string Custom9 { get; set; } = "";
    }
}
