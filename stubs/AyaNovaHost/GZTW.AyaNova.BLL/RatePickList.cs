// Stand-in for the desktop client's rate pick list (GZTW.AyaNova.BLL, can't be had): the data file's "Rates" records.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class RatePickList : List<RatePickList.RatePickListInfo>
    {
        public static RatePickList GetList(bool regional)
        {
            var list = new RatePickList();
            list.AddRange(HostRecords.All<RatePickListInfo>("Rates"));
            return list;
        }

        public bool Contains(Guid id)
        {
            return this.Any(r => r.ID == id);
        }

        public RatePickListInfo this[Guid id]
        {
            get { return this.First(r => r.ID == id); }
        }

        public struct RatePickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public RateTypes RateType { get; set; }
        }
    }
}
