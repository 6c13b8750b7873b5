// Stand-in for the desktop client's receipt item (GZTW.AyaNova.BLL, can't be had): a receipt's "Items" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrderReceiptItem
    {
        public Guid PurchaseOrderItemID { get; set; }
        public decimal ReceiptCost { get; set; }
        public string Created { get; set; }
        public List<PartSerial> SerialNumbers { get; set; } = new List<PartSerial>();
    }
}
