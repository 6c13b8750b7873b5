/*
 * Maps rows of a read-only view listing part requests with their part, warehouse, wholesaler,
 * manufacturer, purchase order, customer and work order status details. As a keyless type it can
 * be queried but never saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// Row of view viewpartinventoryrequestlist.
    /// </summary>
    [Keyless]
    public class ViewPartInventoryRequestList
    {
        /// <summary>
        /// Non-nullable, so every row needs a request id; a null would fail when the row is read.
        /// </summary>
        public long RequestId { get; set; }

        public long? PartId { get; set; }

        public long? PartWarehouseId { get; set; }

        public decimal? Quantity { get; set; }

        public string PartDescription { get; set; }

        public string PartName { get; set; }

        public string PartWarehouseName { get; set; }

        public string WholesalerName { get; set; }

        public long? WoSerial { get; set; }

        public DateTime? RequestDate { get; set; }

        public long? RequestedByUserId { get; set; }

        public string RequestedByUserName { get; set; }

        public long? WholesalerId { get; set; }

        public long? AltWholesalerId { get; set; }

        public string AltWholesalerName { get; set; }

        public string ManufacturerName { get; set; }

        public long? ManufacturerId { get; set; }

        public string PartUpc { get; set; }

        /// <summary>
        /// Nullable like the other purchase order columns, so a row without a value reads as null.
        /// </summary>
        public long? PurchaseOrderId { get; set; }

        public long? PurchaseOrderSerial { get; set; }

        public DateTime? ExpectedReceiveDate { get; set; }

        public DateTime? OrderedDate { get; set; }

        /// <summary>
        /// A decimal quantity that is null when the view gives no value.
        /// </summary>
        public decimal? PartRequestReceived { get; set; }

        public string PurchaseOrderVendor { get; set; }

        public string ManufacturerNumber { get; set; }

        public string CustomerName { get; set; }

        public long? CustomerId { get; set; }

        public long? WoStatusId { get; set; }

        /// <summary>
        /// The status color and name come from the view as text, and WoStatusId holds the matching
        /// id.
        /// </summary>
        public string StatusColor { get; set; }

        public string StatusName { get; set; }
    }
}
