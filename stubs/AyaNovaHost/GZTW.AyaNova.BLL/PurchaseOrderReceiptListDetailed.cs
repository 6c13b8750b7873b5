// Stand-in for the desktop client's receipt list (GZTW.AyaNova.BLL, can't be had): the data file's
// "PurchaseOrderReceipts" records whose "PurchaseOrderID" is the id the criteria names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PurchaseOrderReceiptListDetailed : List<PurchaseOrderReceiptListDetailed.PurchaseOrderReceiptListDetailedInfo>
    {
        public static PurchaseOrderReceiptListDetailed GetList(string criteriaXml)
        {
            Guid? po = HostRecords.CriteriaId(criteriaXml);
            var list = new PurchaseOrderReceiptListDetailed();
            foreach (JToken r in HostData.Records("PurchaseOrderReceipts"))
                if (po == null || (Guid?)r["PurchaseOrderID"] == po)
                    list.Add(new PurchaseOrderReceiptListDetailedInfo { LT_O_PurchaseOrderReceipt = HostRecords.Cell(r, "ID", "ID") });
            return list;
        }

        public struct PurchaseOrderReceiptListDetailedInfo
        {
            public GridNameValueCellItem LT_O_PurchaseOrderReceipt { get; set; }
        }
    }
}
