// Stand-in for the desktop client's part inventory list (GZTW.AyaNova.BLL, can't be had): the data file's
// "PartInventory" records {"PartID", "PartWarehouseID", "QuantityOnHand", "MinStockLevel", "Serials": [..]}, one per
// part and warehouse.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartInventoryList : List<PartInventoryList.PartInventoryListInfo>
    {
        /// <summary>
        /// In this stub criteriaXml is ignored and every "PartInventory" record is returned, unlike
        /// the client's list, which applies the grid criteria.
        /// </summary>
        public static PartInventoryList GetList(string criteriaXml)
        {
            return Read(null);
        }

        public static PartInventoryList GetListForSingleItem(Guid partId)
        {
            return Read(partId);
        }

        static PartInventoryList Read(Guid? partId)
        {
            var list = new PartInventoryList();
            foreach (JToken r in HostData.Records("PartInventory"))
            {
                if (partId != null && (Guid)r["PartID"] != partId)
                    continue;
                var serials = new PartSerialPickList();
                serials.AddRange((r["Serials"] ?? new JArray()).Select(s => new PartSerialPickList.PartSerialPickListInfo { SerialNumber = (string)s }));
                list.Add(new PartInventoryListInfo
                {
                    LT_O_Part = HostRecords.Cell(r, "PartID", "PartID"),
                    LT_O_PartWarehouse = HostRecords.Cell(r, "PartWarehouseID", "PartWarehouseID"),
                    LT_PartByWarehouseInventory_Label_QuantityOnHand = (decimal?)r["QuantityOnHand"] ?? 0,
                    LT_PartByWarehouseInventory_Label_MinStockLevel = (decimal?)r["MinStockLevel"] ?? 0,
                    LT_PartSerial_Label_List = serials
                });
            }
            return list;
        }

        public struct PartInventoryListInfo
        {
            public GridNameValueCellItem LT_O_Part { get; set; }
            public GridNameValueCellItem LT_O_PartWarehouse { get; set; }
            public decimal LT_PartByWarehouseInventory_Label_QuantityOnHand { get; set; }
            public decimal LT_PartByWarehouseInventory_Label_MinStockLevel { get; set; }
            public PartSerialPickList LT_PartSerial_Label_List { get; set; }
        }
    }
}
