// Stand-in for the desktop client's TaskGroup collection (GZTW.AyaNova.BLL, can't be had): the data file's "TaskGroups" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class TaskGroups : List<TaskGroup>
    {
        public static TaskGroups GetItems()
        {
            var list = new TaskGroups();
            list.AddRange(HostRecords.All<TaskGroup>("TaskGroups"));
            return list;
        }
    }
}
