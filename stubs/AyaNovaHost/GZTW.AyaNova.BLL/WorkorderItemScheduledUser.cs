// Stand-in for the desktop client's scheduled user of a work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemScheduledUser
    {
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StopDate { get; set; }
        public Guid ServiceRateID { get; set; }
        public decimal EstimatedQuantity { get; set; }
    }
}
