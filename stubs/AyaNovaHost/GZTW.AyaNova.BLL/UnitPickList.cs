// Stand-in for the desktop client's unit pick list (GZTW.AyaNova.BLL, can't be had): the data file's "Units" records.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UnitPickList : List<UnitPickList.UnitPickListInfo>
    {
        public static UnitPickList GetListOfAll()
        {
            var list = new UnitPickList();
            list.AddRange(HostRecords.All<UnitPickListInfo>("Units"));
            return list;
        }

        public struct UnitPickListInfo
        {
            public Guid ID { get; set; }
            public string Serial { get; set; }
        }
    }
}
