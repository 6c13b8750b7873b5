// Stand-in for the desktop client's priority (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "Priorities" records
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Priority : BizObject
    {
        public int ARGB { get; set; }
    }
}
