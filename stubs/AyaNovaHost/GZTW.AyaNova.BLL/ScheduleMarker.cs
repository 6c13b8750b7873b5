// Stand-in for the desktop client's schedule marker (GZTW.AyaNova.BLL, can't be had): the data file's
// "ScheduleMarkers" records {"ID", "Name", "Notes", "FollowID", "FollowType", "StartDate", "StopDate", "ARGB", "SourceID",
// "ScheduleMarkerSourceType", "Creator", "Modifier", "Created", "Modified"}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ScheduleMarker
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public Guid FollowID { get; set; }
        public RootObjectTypes FollowType { get; set; }
        public string StartDate { get; set; }
        public string StopDate { get; set; }
        public int ARGB { get; set; }
        public Guid SourceID { get; set; }
        public RootObjectTypes ScheduleMarkerSourceType { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }

        public static ScheduleMarker GetItem(Guid id)
        {
            JToken r = HostData.Records("ScheduleMarkers").FirstOrDefault(m => (Guid)m["ID"] == id);
            if (r == null)
                throw new ApplicationException("Schedule marker " + id + " not found");
            return r.ToObject<ScheduleMarker>();
        }
    }
}
