// Stand-in for the desktop client's part entry of a work order item (GZTW.AyaNova.BLL, can't be had): read with its
// work order from the data file.
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemPart
    {
        public Guid ID { get; set; }
        public Guid PartID { get; set; }
        public Guid PartWarehouseID { get; set; }
        public Guid TaxPartSaleID { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal Cost { get; set; }
        public decimal Price { get; set; }
    }
}
