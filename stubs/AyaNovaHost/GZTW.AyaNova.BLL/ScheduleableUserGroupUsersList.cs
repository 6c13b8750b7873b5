// Stand-in for the desktop client's schedulable group membership (GZTW.AyaNova.BLL, can't be had): the data
// file's "ScheduleableUserGroups" records {"ID", "Users": [user ids]}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ScheduleableUserGroupUsersList
    {
        private readonly List<Guid> _users = new List<Guid>();

        public static ScheduleableUserGroupUsersList GetList(Guid groupID)
        {
            ScheduleableUserGroupUsersList list = new ScheduleableUserGroupUsersList();
            JToken g = HostData.Records("ScheduleableUserGroups").FirstOrDefault(r => (Guid)r["ID"] == groupID);
            if (g != null)
                list._users.AddRange(g["Users"].Select(u => (Guid)u));
            return list;
        }

        public bool Contains(Guid userID)
        {
            return _users.Contains(userID);
        }
    }
}
