// Stand-in for the desktop client's DispatchZone collection (GZTW.AyaNova.BLL, can't be had): the data file's "DispatchZones" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class DispatchZones : List<DispatchZone>
    {
        public static DispatchZones GetItems(bool regional)
        {
            var list = new DispatchZones();
            list.AddRange(HostRecords.All<DispatchZone>("DispatchZones"));
            return list;
        }
    }
}
