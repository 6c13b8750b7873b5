// Stand-in for the desktop client's WorkorderStatus collection (GZTW.AyaNova.BLL, can't be had): the data file's "WorkorderStatuses" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderStatuses : List<WorkorderStatus>
    {
        public static WorkorderStatuses GetItems()
        {
            var list = new WorkorderStatuses();
            list.AddRange(HostRecords.All<WorkorderStatus>("WorkorderStatuses"));
            return list;
        }
    }
}
