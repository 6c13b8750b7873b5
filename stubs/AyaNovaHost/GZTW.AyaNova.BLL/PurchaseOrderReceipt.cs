// Stand-in for the desktop client's purchase order receipt object (GZTW.AyaNova.BLL, can't be had): the data file's "PurchaseOrderReceipts" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrderReceipt : BizObject
    {
        public Guid PurchaseOrderID { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public List<PurchaseOrderReceiptItem> Items { get; set; } = new List<PurchaseOrderReceiptItem>();

        public static PurchaseOrderReceipt GetItem(Guid id)
        {
            return HostRecords.Get<PurchaseOrderReceipt>("PurchaseOrderReceipts", id);
        }
    }
}
