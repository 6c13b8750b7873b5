// Stand-in for the desktop client's inventory adjustment object (GZTW.AyaNova.BLL, can't be had): the data file's "PartInventoryAdjustments" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PartInventoryAdjustment : BizObject
    {
        public int AdjustmentNumber { get; set; }
        public string DateAdjusted { get; set; }
        public string ReasonForAdjustment { get; set; }
        public List<PartInventoryAdjustmentItem> Items { get; set; } = new List<PartInventoryAdjustmentItem>();

        public static PartInventoryAdjustment GetItem(Guid id)
        {
            return HostRecords.Get<PartInventoryAdjustment>("PartInventoryAdjustments", id);
        }
    }
}
