// Stand-in for the desktop client's schedule list (GZTW.AyaNova.BLL, can't be had): rows are the data file's
// "Appointments" records {"SourceObjectType", "SourceObjectID", "AppliesToObjectType", "AppliesToObjectID",
// "StartDateTime", "EndDateTime", "WorkorderID", "ServiceNumber", "Subject"}.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class AppointmentList : List<AppointmentList.AppointmentListInfo>
    {
        /// <summary>The entries that overlap the range: schedule markers, and the work the given user is scheduled for.</summary>
        public static AppointmentList GetList(DateTime from, DateTime to, Guid userID)
        {
            AppointmentList list = new AppointmentList();
            foreach (JObject r in HostData.Records("Appointments"))
            {
                AppointmentListInfo i = r.ToObject<AppointmentListInfo>();
                if (i.StartDateTime >= to || i.EndDateTime <= from)
                    continue;
                if (i.SourceObjectType != RootObjectTypes.ScheduleMarker && i.AppliesToObjectID != userID)
                    continue;
                list.Add(i);
            }
            return list;
        }

        public class AppointmentListInfo
        {
            public RootObjectTypes SourceObjectType { get; set; }
            public Guid SourceObjectID { get; set; }
            public RootObjectTypes AppliesToObjectType { get; set; }
            public Guid AppliesToObjectID { get; set; }
            public DateTime StartDateTime { get; set; }
            public DateTime EndDateTime { get; set; }
            public Guid WorkorderID { get; set; }
            public int ServiceNumber { get; set; }
            public string Subject { get; set; }
        }
    }
}
