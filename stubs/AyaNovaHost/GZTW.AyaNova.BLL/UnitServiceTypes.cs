// Stand-in for the desktop client's UnitServiceType collection (GZTW.AyaNova.BLL, can't be had): the data file's "UnitServiceTypes" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UnitServiceTypes : List<UnitServiceType>
    {
        public static UnitServiceTypes GetItems()
        {
            var list = new UnitServiceTypes();
            list.AddRange(HostRecords.All<UnitServiceType>("UnitServiceTypes"));
            return list;
        }
    }
}
