// Stand-in for the desktop client's ScheduleMarker collection (GZTW.AyaNova.BLL, can't be had): the data file's "ScheduleMarkers" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ScheduleMarkers : List<ScheduleMarker>
    {
        public static ScheduleMarkers GetItems()
        {
            var list = new ScheduleMarkers();
            list.AddRange(HostRecords.All<ScheduleMarker>("ScheduleMarkers"));
            return list;
        }
    }
}
