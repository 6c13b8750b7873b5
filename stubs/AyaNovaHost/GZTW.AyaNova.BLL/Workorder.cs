// Stand-in for the desktop client's work order (GZTW.AyaNova.BLL, can't be had): the data file's "Workorders"
// records {"ID", "ClientID", "WorkorderService": {"ServiceNumber"}, "WorkorderItems": [{"ID",
// "ScheduledUsers": [{"ID", "UserID", "StartDate"}], "Labors": [{"ID", "UserID", "ServiceStartDate"}],
// "Travels": [{"ID", "UserID", "TravelStartDate"}]}]}; the migration also reads the BizObject members, the fields below,
// "WorkorderQuote" / "WorkorderPreventiveMaintenance" and the items' other fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Workorder : BizObject
    {
        public Guid ClientID { get; set; }
        public WorkorderTypes WorkorderType { get; set; }
        public Guid ProjectID { get; set; }
        public Guid WorkorderStatusID { get; set; }
        public Guid WorkorderCategoryID { get; set; }
        public string Summary { get; set; }
        public string InternalReferenceNumber { get; set; }
        public string CustomerReferenceNumber { get; set; }
        public string CustomerContactName { get; set; }
        public bool Onsite { get; set; }
        public bool Closed { get; set; }
        public bool ServiceCompleted { get; set; }
        public WorkorderQuoteInfo WorkorderQuote { get; set; }
        public WorkorderPreventiveMaintenanceInfo WorkorderPreventiveMaintenance { get; set; }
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

        /// <summary>The work orders of one kind (service, quote or preventive maintenance), in file order.</summary>
        public static List<Workorder> GetItems(WorkorderTypes type)
        {
            return All().Where(x => x.WorkorderType == type).ToList();
        }

        private static IEnumerable<Workorder> All()
        {
            return HostData.Records("Workorders").Select(r => r.ToObject<Workorder>());
        }

        public class WorkorderServiceInfo
        {
            public int ServiceNumber { get; set; }
            public string ServiceDate { get; set; }
            public string CloseByDate { get; set; }
            public string InvoiceNumber { get; set; }
        }

        public class WorkorderQuoteInfo
        {
            public int QuoteNumber { get; set; }
            public Guid PreparedByID { get; set; }
            public string Introduction { get; set; }
            public string QuoteRequestDate { get; set; }
            public string ValidUntilDate { get; set; }
            public string DateSubmitted { get; set; }
            public string DateApproved { get; set; }
        }

        public class WorkorderPreventiveMaintenanceInfo
        {
            public int PreventiveMaintenanceNumber { get; set; }
            public bool Active { get; set; }
            public string NextServiceDate { get; set; }
            public string StopGeneratingDate { get; set; }
            public int GenerateSpan { get; set; }
            public int GenerateSpanUnit { get; set; }
            public int ThresholdSpan { get; set; }
            public int ThresholdSpanUnit { get; set; }
        }
    }

}
