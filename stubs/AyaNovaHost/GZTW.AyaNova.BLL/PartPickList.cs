// Stand-in for the desktop client's part pick list (GZTW.AyaNova.BLL, can't be had): the data file's "Parts" records.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PartPickList : List<PartPickList.PartPickListInfo>
    {
        public static PartPickList GetAllParts()
        {
            var list = new PartPickList();
            list.AddRange(HostRecords.All<PartPickListInfo>("Parts"));
            return list;
        }

        public struct PartPickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }
    }
}
