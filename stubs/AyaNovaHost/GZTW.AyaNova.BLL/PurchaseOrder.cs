// Stand-in for the desktop client's purchase order object (GZTW.AyaNova.BLL, can't be had): the data file's "PurchaseOrders" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrder : BizObject
    {
        public int PONumber { get; set; }
        public string VendorMemo { get; set; }
        public string ReferenceNumber { get; set; }
        public string OrderedDate { get; set; }
        public string ExpectedReceiveDate { get; set; }
        public Guid DropShipToClientID { get; set; }
        public Guid VendorID { get; set; }
        public Guid ProjectID { get; set; }
        public PurchaseOrderStatus Status { get; set; }
        public List<PurchaseOrderItem> OrderItems { get; set; } = new List<PurchaseOrderItem>();

        public static PurchaseOrder GetItem(Guid id)
        {
            return HostRecords.Get<PurchaseOrder>("PurchaseOrders", id);
        }
    }
}
