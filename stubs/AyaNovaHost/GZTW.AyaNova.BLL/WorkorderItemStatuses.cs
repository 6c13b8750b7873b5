// Stand-in for the desktop client's WorkorderItemStatus collection (GZTW.AyaNova.BLL, can't be had): the data file's "WorkorderItemStatuses" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemStatuses : List<WorkorderItemStatus>
    {
        public static WorkorderItemStatuses GetItems()
        {
            var list = new WorkorderItemStatuses();
            list.AddRange(HostRecords.All<WorkorderItemStatus>("WorkorderItemStatuses"));
            return list;
        }
    }
}
