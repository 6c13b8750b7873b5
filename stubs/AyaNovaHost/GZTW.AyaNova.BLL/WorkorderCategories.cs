// Stand-in for the desktop client's WorkorderCategory collection (GZTW.AyaNova.BLL, can't be had): the data file's "WorkorderCategories" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderCategories : List<WorkorderCategory>
    {
        public static WorkorderCategories GetItems()
        {
            var list = new WorkorderCategories();
            list.AddRange(HostRecords.All<WorkorderCategory>("WorkorderCategories"));
            return list;
        }
    }
}
