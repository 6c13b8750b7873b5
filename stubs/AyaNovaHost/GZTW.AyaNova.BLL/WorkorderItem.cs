// Stand-in for the desktop client's work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItem
    {
        public Guid ID { get; set; }
        public List<WorkorderItemScheduledUser> ScheduledUsers { get; set; } = new List<WorkorderItemScheduledUser>();
        public List<WorkorderItemLabor> Labors { get; set; } = new List<WorkorderItemLabor>();
        public WorkorderItemTravels Travels { get; set; } = new WorkorderItemTravels();
    }
}
