// Stand-in for the desktop client's list of a user's memos (GZTW.AyaNova.BLL, can't be had): the data file's
// "Memos" records sent to that user ("ToID").
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UserMemoIdList : List<UserMemoIdList.UserMemoIdListInfo>
    {
        public static UserMemoIdList GetList(Guid userId)
        {
            var list = new UserMemoIdList();
            foreach (JToken r in HostData.Records("Memos"))
                if ((Guid?)r["ToID"] == userId)
                    list.Add(new UserMemoIdListInfo { mID = (Guid)r["ID"] });
            return list;
        }

        public struct UserMemoIdListInfo
        {
            public Guid mID { get; set; }
        }
    }
}
