// Stand-in for the desktop client's part category (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "PartCategories" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class PartCategory
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
