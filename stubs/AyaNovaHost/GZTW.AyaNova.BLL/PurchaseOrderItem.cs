// Stand-in for the desktop client's purchase order item (GZTW.AyaNova.BLL, can't be had): a purchase order's "OrderItems" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrderItem
    {
        public Guid ID { get; set; }
        public Guid PartID { get; set; }
        public Guid PartWarehouseID { get; set; }
        public Guid PartRequestedByID { get; set; }
        public Guid PurchaseTaxCodeID { get; set; }
        public Guid WorkorderItemPartRequestID { get; set; }
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityReceived { get; set; }
        public decimal PurchaseOrderCost { get; set; }
    }
}
