// Stand-in for the desktop client's task group (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "TaskGroups" records
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class TaskGroup : BizObject
    {
        public string Description { get; set; }
        public List<TaskGroupTask> Tasks { get; set; } = new List<TaskGroupTask>();
    }
}
