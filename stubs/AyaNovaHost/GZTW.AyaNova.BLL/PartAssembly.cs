// Stand-in for the desktop client's part assembly (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "PartAssemblies" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class PartAssembly : BizObject
    {
        public string Description { get; set; }
    }
}
