/*
 * Sets a minimum quantity for one part in one warehouse, keyed by PartId and PartWarehouseId, with
 * PartWarehouseDisplay as an unstored label for the warehouse.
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
    /// Minimum stock level of a part in one warehouse.
    /// </summary>
    public class PartStockLevel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long PartWarehouseId { get; set; }

        public long PartId { get; set; }

        /// <summary>
        /// A non-nullable decimal, so a minimum that is never set is 0.
        /// </summary>
        public decimal MinimumQuantity { get; set; }

        [NotMapped]
        public string PartWarehouseDisplay { get; set; }
    }
}
