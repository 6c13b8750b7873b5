// Stand-in for the desktop client's work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
// Dates the migration reads are strings, as the data file gives them.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItem
    {
        public Guid ID { get; set; }
        public string Summary { get; set; }
        public string TechNotes { get; set; }
        public Guid WorkorderStatusID { get; set; }
        public Guid PriorityID { get; set; }
        public Guid TypeID { get; set; }
        public Guid UnitID { get; set; }
        public string RequestDate { get; set; }
        public bool WarrantyService { get; set; }
        public List<WorkorderItemPart> Parts { get; set; } = new List<WorkorderItemPart>();
        public List<WorkorderItemPartRequest> PartRequests { get; set; } = new List<WorkorderItemPartRequest>();
        public List<WorkorderItemScheduledUser> ScheduledUsers { get; set; } = new List<WorkorderItemScheduledUser>();
        public List<WorkorderItemLabor> Labors { get; set; } = new List<WorkorderItemLabor>();
        public WorkorderItemTravels Travels { get; set; } = new WorkorderItemTravels();
    }
}
