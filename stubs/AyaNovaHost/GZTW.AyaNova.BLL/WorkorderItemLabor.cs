// Stand-in for the desktop client's labor entry of a work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemLabor
    {
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
        public DateTime ServiceStartDate { get; set; }
        public DateTime ServiceStopDate { get; set; }
        public Guid ServiceRateID { get; set; }
        public Guid TaxRateSaleID { get; set; }
        public string ServiceDetails { get; set; }
        public decimal ServiceRateQuantity { get; set; }
        public decimal NoChargeQuantity { get; set; }
    }
}
