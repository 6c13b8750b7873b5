/*
 * Maps rows of a read-only view of parts that need restocking per warehouse. Each row has display
 * names for the warehouse, manufacturer and both wholesalers, plus the quantities involved. The
 * type is keyless, so it is only read.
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
    /// Row of view viewrestockrequired: parts below their stock level per warehouse.
    /// </summary>
    [Keyless]
    public class ViewRestockRequired
    {
        public long? PartId { get; set; }

        public long? PartWarehouseId { get; set; }

        public string PartName { get; set; }

        public string PartDescription { get; set; }

        public string DisplayWarehouse { get; set; }

        public long? ManufacturerId { get; set; }

        public string DisplayManufacturer { get; set; }

        public long? WholesalerId { get; set; }

        public string DisplayWholesaler { get; set; }

        public long? AlternativeWholesalerId { get; set; }

        public string DisplayAlternativeWholesaler { get; set; }

        /// <summary>
        /// All quantities are nullable decimals taken as the view gives them; this type does no
        /// arithmetic on them.
        /// </summary>
        public decimal? MinimumQuantity { get; set; }

        public decimal? Balance { get; set; }

        public decimal? OnOrderQuantity { get; set; }

        public decimal? RequiredQuantity { get; set; }
    }
}
