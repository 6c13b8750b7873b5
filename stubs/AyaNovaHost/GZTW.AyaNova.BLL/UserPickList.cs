// Stand-in for the desktop client's user pick list (GZTW.AyaNova.BLL, can't be had): the data file's "Users"
// records. Enumeration is non-generic, as in the client's CSLA read-only collections.
using System;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UserPickList : ReadOnlyCollectionBase
    {
        /// <summary>All users; the stand-in has nothing to filter on, so the flag is not used.</summary>
        public static UserPickList GetList(bool regional)
        {
            UserPickList list = new UserPickList();
            foreach (JObject r in HostData.Records("Users"))
                list.InnerList.Add(r.ToObject<UserPickListInfo>());
            return list;
        }

        /// <summary>The entry for a user id; an unknown id gives an empty, inactive entry.</summary>
        public UserPickListInfo this[string id]
        {
            get
            {
                Guid g = new Guid(id);
                foreach (UserPickListInfo i in InnerList)
                    if (i.ID == g)
                        return i;
                return new UserPickListInfo { Name = "" };
            }
        }

        /// <summary>The user's name ("" for an unknown id).</summary>
        public string this[Guid id]
        {
            get { return this[id.ToString()].Name; }
        }

        public class UserPickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public UserTypes Type { get; set; }
            public bool Active { get; set; }
        }
    }
}
