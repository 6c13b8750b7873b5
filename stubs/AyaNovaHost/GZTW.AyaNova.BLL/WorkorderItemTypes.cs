// Stand-in for the desktop client's WorkorderItemType collection (GZTW.AyaNova.BLL, can't be had): the data file's "WorkorderItemTypes" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemTypes : List<WorkorderItemType>
    {
        public static WorkorderItemTypes GetItems()
        {
            var list = new WorkorderItemTypes();
            list.AddRange(HostRecords.All<WorkorderItemType>("WorkorderItemTypes"));
            return list;
        }
    }
}
