// Stand-in for the desktop client's workorder category (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "WorkorderCategories" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderCategory
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
