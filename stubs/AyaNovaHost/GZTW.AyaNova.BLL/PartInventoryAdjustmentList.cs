// Stand-in for the desktop client's inventory adjustment list (GZTW.AyaNova.BLL, can't be had): the data file's
// "PartInventoryAdjustments" records.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartInventoryAdjustmentList : List<PartInventoryAdjustmentList.PartInventoryAdjustmentListInfo>
    {
        /// <summary>
        /// In this stub criteriaXml is ignored and every "PartInventoryAdjustments" record is
        /// returned, unlike the client's list, which applies the grid criteria.
        /// </summary>
        public static PartInventoryAdjustmentList GetList(string criteriaXml)
        {
            var list = new PartInventoryAdjustmentList();
            foreach (JToken r in HostData.Records("PartInventoryAdjustments"))
                list.Add(new PartInventoryAdjustmentListInfo { LT_PartInventoryAdjustment_Label_AdjustmentNumber = HostRecords.Cell(r, "ID", "AdjustmentNumber") });
            return list;
        }

        public struct PartInventoryAdjustmentListInfo
        {
            public GridNameValueCellItem LT_PartInventoryAdjustment_Label_AdjustmentNumber { get; set; }
        }
    }
}
