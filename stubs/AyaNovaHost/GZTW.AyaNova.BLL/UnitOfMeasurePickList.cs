// Stand-in for the desktop client's unit of measure pick list (GZTW.AyaNova.BLL, can't be had): the data file's
// "UnitsOfMeasure" records {"ID", "Name"}.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UnitOfMeasurePickList : List<UnitOfMeasurePickList.UnitOfMeasurePickListInfo>
    {
        public static UnitOfMeasurePickList GetList(bool regional)
        {
            var list = new UnitOfMeasurePickList();
            list.AddRange(HostRecords.All<UnitOfMeasurePickListInfo>("UnitsOfMeasure"));
            return list;
        }

        public bool Contains(Guid id)
        {
            return this.Any(r => r.ID == id);
        }

        public UnitOfMeasurePickListInfo this[Guid id]
        {
            get { return this.First(r => r.ID == id); }
        }

        public struct UnitOfMeasurePickListInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }
    }
}
