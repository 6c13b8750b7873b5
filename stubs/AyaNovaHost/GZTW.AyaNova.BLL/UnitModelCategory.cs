// Stand-in for the desktop client's unit model category (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "UnitModelCategories" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class UnitModelCategory
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
