// Stand-in for the desktop client's UnitModelCategory collection (GZTW.AyaNova.BLL, can't be had): the data file's "UnitModelCategories" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UnitModelCategories : List<UnitModelCategory>
    {
        public static UnitModelCategories GetItems()
        {
            var list = new UnitModelCategories();
            list.AddRange(HostRecords.All<UnitModelCategory>("UnitModelCategories"));
            return list;
        }
    }
}
