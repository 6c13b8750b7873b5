/*
 * Stores one line of a purchase order: the part, the warehouse, the ordered and received
 * quantities and costs, and the received date. It also holds an optional requester, tax code,
 * vendor part number, serials text and work-order part request link. The NotMapped members carry
 * display names and computed totals and taxes for the client and are not stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// One part line of a purchase order.
    /// </summary>
    public class PurchaseOrderItem
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long PurchaseOrderId { get; set; }

        public long PartId { get; set; }

        public long PartWarehouseId { get; set; }

        /// <summary>
        /// Ordered and received quantities are separate non-nullable decimals, so a line that has
        /// received nothing has QuantityReceived 0.
        /// </summary>
        public decimal QuantityOrdered { get; set; }

        public decimal QuantityReceived { get; set; }

        public decimal PurchaseOrderCost { get; set; }

        public decimal ReceivedCost { get; set; }

        /// <summary>
        /// Nullable, so a line with nothing received can leave it empty.
        /// </summary>
        public DateTime? ReceivedDate { get; set; }

        public long? PartRequestedById { get; set; }

        public long? PurchaseTaxCodeId { get; set; }

        public string VendorPartNumber { get; set; }

        /// <summary>
        /// A single string, not a list of PartSerial rows.
        /// </summary>
        public string Serials { get; set; }

        public long? WorkOrderItemPartRequestId { get; set; }

        /// <summary>
        /// The totals and taxes here are not stored; they are sent in JSON for display.
        /// </summary>
        [NotMapped]
        public decimal LineTotalViz { get; set; }

        [NotMapped]
        public decimal NetTotalViz { get; set; }

        [NotMapped]
        public string PartDescriptionViz { get; set; }

        [NotMapped]
        public string PartManufacturerNumberViz { get; set; }

        [NotMapped]
        public string PartNameViz { get; set; }

        [NotMapped]
        public string PartRequestedByViz { get; set; }

        [NotMapped]
        public string PartUnitOfMeasureViz { get; set; }

        [NotMapped]
        public string PurchaseTaxCodeViz { get; set; }

        [NotMapped]
        public decimal TaxAViz { get; set; }

        [NotMapped]
        public decimal TaxBViz { get; set; }

        [NotMapped]
        public string UpcViz { get; set; }

        [NotMapped]
        public string WarehouseViz { get; set; }

        [NotMapped]
        public string WorkOrderItemPartRequestViz { get; set; }

        /// <summary>
        /// Hidden from JSON so a line does not serialize its parent order.
        /// </summary>
        [JsonIgnore]
        public PurchaseOrder PurchaseOrder { get; set; }
    }
}
