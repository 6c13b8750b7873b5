/*
 * Maps rows of a read-only database view that brings together part, warehouse, wholesaler,
 * manufacturer and inventory quantity data. Because the type is keyless, EF Core can query the
 * rows but never tracks or saves them.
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
    /// Row of view viewpartinventorylist.
    /// </summary>
    [Keyless]
    public class ViewPartInventoryList
    {
        /// <summary>
        /// Nullable, so a row with no value in this column reads as null instead of failing.
        /// </summary>
        public long? PartId { get; set; }

        public string PartName { get; set; }

        public string PartDescription { get; set; }

        public bool? PartActive { get; set; }

        public decimal? PartCost { get; set; }

        public decimal? PartRetail { get; set; }

        /// <summary>
        /// Starts as an empty list on a new instance; a read row takes the view's value.
        /// </summary>
        public List<string> PartTags { get; set; } = new List<string>();

        public long? PartWarehouseId { get; set; }

        public string PartWarehouseName { get; set; }

        public string WholesalerName { get; set; }

        public long? WholesalerId { get; set; }

        public long? AltWholesalerId { get; set; }

        public string AltWholesalerName { get; set; }

        public decimal? OnHandQty { get; set; }

        public decimal? OnOrderQty { get; set; }

        public decimal? OnOrderCommittedQty { get; set; }

        public decimal? RestockMinQty { get; set; }

        public decimal? ReorderQty { get; set; }

        /// <summary>
        /// This is the one non-nullable id here, so a null in this column would make reading the
        /// row fail.
        /// </summary>
        public long PartInventoryId { get; set; }

        public string PartInventoryDescription { get; set; }

        public string ManufacturerName { get; set; }

        public long? ManufacturerId { get; set; }
    }
}
