// Stand-in for the desktop client's work order (GZTW.AyaNova.BLL, can't be had): the data file's "Workorders"
// records {"ID", "ClientID", "WorkorderService": {"ServiceNumber"}, "WorkorderItems": [{"ID",
// "ScheduledUsers": [{"ID", "UserID", "StartDate"}], "Labors": [{"ID", "UserID", "ServiceStartDate"}],
// "Travels": [{"ID", "UserID", "TravelStartDate"}]}]}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Workorder
    {
        public Guid ID { get; set; }
        public Guid ClientID { get; set; }
        public WorkorderServiceInfo WorkorderService { get; set; }
        public WorkorderItems WorkorderItems { get; set; }

        public static Workorder GetItemNoMRU(Guid id)
        {
            Workorder w = All().FirstOrDefault(x => x.ID == id);
            if (w == null)
                throw new ApplicationException("Work order " + id + " not found");
            return w;
        }

        /// <summary>The work order that holds the given child record (scheduled user, labor or travel).</summary>
        public static Workorder GetWorkorderByRelativeNoMRU(RootObjectTypes relativeType, Guid relativeID)
        {
            Workorder w = All().FirstOrDefault(x => x.WorkorderItems.Any(i =>
                i.ScheduledUsers.Any(s => s.ID == relativeID) || i.Labors.Any(l => l.ID == relativeID) || i.Travels.Any(t => t.ID == relativeID)));
            if (w == null)
                throw new ApplicationException(relativeType + " " + relativeID + " not found on any work order");
            return w;
        }

        private static IEnumerable<Workorder> All()
        {
            return HostData.Records("Workorders").Select(r => r.ToObject<Workorder>());
        }

        public class WorkorderServiceInfo
        {
            public int ServiceNumber { get; set; }
        }
    }

}
