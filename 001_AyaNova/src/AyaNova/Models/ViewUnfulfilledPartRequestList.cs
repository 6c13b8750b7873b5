/*
 * Maps rows of a read-only view of part requests, with the part, warehouse, requesting user and
 * wholesaler details for each. The type is keyless, so rows are queried and never saved.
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
    /// Row of view viewunfulfilledpartrequestlist: part requests not yet on order.
    /// </summary>
    [Keyless]
    public class ViewUnfulfilledPartRequestList
    {
        /// <summary>
        /// Every column is nullable, including RequestId, so any missing value reads as null rather
        /// than failing the row.
        /// </summary>
        public long? RequestId { get; set; }

        public long? PartId { get; set; }

        public long? PartWarehouseId { get; set; }

        public decimal? Quantity { get; set; }

        public long? Serial { get; set; }

        public string PartDescription { get; set; }

        public string PartName { get; set; }

        public string PartWarehouseName { get; set; }

        public string WholesalerName { get; set; }

        public long? RequestedByUserId { get; set; }

        public string RequestedByUserName { get; set; }

        public long? WholesalerId { get; set; }

        public long? AltWholesalerId { get; set; }

        public string AltWholesalerName { get; set; }
    }
}
