// Stand-in for the desktop client's travel entry of a work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemTravel
    {
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
        public DateTime TravelStartDate { get; set; }
        public DateTime TravelStopDate { get; set; }
        public Guid TravelRateID { get; set; }
        public Guid TaxRateSaleID { get; set; }
        public string TravelDetails { get; set; }
        public decimal TravelRateQuantity { get; set; }
        public decimal NoChargeQuantity { get; set; }
        public decimal Distance { get; set; }
    }
}
