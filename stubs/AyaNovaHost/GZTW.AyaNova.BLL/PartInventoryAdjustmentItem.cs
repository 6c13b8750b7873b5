// Stand-in for the desktop client's inventory adjustment item (GZTW.AyaNova.BLL, can't be had): an adjustment's "Items" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PartInventoryAdjustmentItem
    {
        public Guid PartID { get; set; }
        public Guid PartWarehouseID { get; set; }
        public decimal QuantityAdjustment { get; set; }
        public List<PartSerial> SerialNumbers { get; set; } = new List<PartSerial>();
    }
}
