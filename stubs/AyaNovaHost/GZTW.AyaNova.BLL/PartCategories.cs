// Stand-in for the desktop client's PartCategory collection (GZTW.AyaNova.BLL, can't be had): the data file's "PartCategories" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartCategories : List<PartCategory>
    {
        public static PartCategories GetItems()
        {
            var list = new PartCategories();
            list.AddRange(HostRecords.All<PartCategory>("PartCategories"));
            return list;
        }
    }
}
