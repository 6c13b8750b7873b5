// Stand-in for the desktop client's purchase order list (GZTW.AyaNova.BLL, can't be had): the data file's
// "PurchaseOrders" records in file order.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrderList : List<PurchaseOrderList.PurchaseOrderListInfo>
    {
        public static PurchaseOrderList GetListByCriteria(string criteriaXml)
        {
            var list = new PurchaseOrderList();
            foreach (JToken r in HostData.Records("PurchaseOrders"))
                list.Add(new PurchaseOrderListInfo { LT_PurchaseOrder_Label_PONumber = HostRecords.Cell(r, "ID", "PONumber") });
            return list;
        }

        public struct PurchaseOrderListInfo
        {
            public GridNameValueCellItem LT_PurchaseOrder_Label_PONumber { get; set; }
        }
    }
}
