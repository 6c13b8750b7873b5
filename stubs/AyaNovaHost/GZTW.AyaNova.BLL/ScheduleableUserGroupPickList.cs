// Stand-in for the desktop client's schedulable user group pick list (GZTW.AyaNova.BLL, can't be had): the data
// file's "ScheduleableUserGroups" records {"ID", "Name"}.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class ScheduleableUserGroupPickList : List<ScheduleableUserGroupPickList.ScheduleableUserGroupPickListInfo>
    {
        public static ScheduleableUserGroupPickList GetList()
        {
            var list = new ScheduleableUserGroupPickList();
            list.AddRange(HostRecords.All<ScheduleableUserGroupPickListInfo>("ScheduleableUserGroups"));
            return list;
        }

        public struct ScheduleableUserGroupPickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }
    }
}
