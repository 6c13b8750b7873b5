// Stand-in for the desktop client's list of schedulable users (GZTW.AyaNova.BLL, can't be had): the data file's
// "Users" records of type Schedulable.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UserListScheduleable : List<UserListScheduleable.UserListScheduleableInfo>
    {
        public static UserListScheduleable GetList()
        {
            UserListScheduleable list = new UserListScheduleable();
            foreach (JObject r in HostData.Records("Users"))
                if (r["Type"].ToObject<UserTypes>() == UserTypes.Schedulable)
                    list.Add(r.ToObject<UserListScheduleableInfo>());
            return list;
        }

        public class UserListScheduleableInfo
        {
            public Guid ID { get; set; }
            public Guid RegionID { get; set; }
            public Guid DispatchZoneID { get; set; }
            public bool Active { get; set; }
        }
    }
}
