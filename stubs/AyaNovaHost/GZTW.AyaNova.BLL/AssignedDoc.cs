// Stand-in for the desktop client's assigned document (GZTW.AyaNova.BLL, can't be had): a record's "Docs" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class AssignedDoc
    {
        public string URL { get; set; }
        public string Description { get; set; }
    }
}
