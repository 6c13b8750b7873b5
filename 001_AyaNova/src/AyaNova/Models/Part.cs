/*
 * Holds one inventory part: its name, description, pricing, unit and UPC, plus optional
 * manufacturer and wholesaler links, each with its own part number string. The four NotMapped Viz
 * strings lack JsonIgnore, so they are sent to clients but never stored, and any value a client
 * sends back in them is not saved.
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
    /// A part in the inventory.
    /// </summary>
    public class Part : ICoreBizObjectModel
    {
        /// <summary>
        /// The type is fixed to Part and hidden from both the database and JSON, so a client can
        /// neither see nor set it here.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Part; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a part need not name a manufacturer; the matching number string is a
        /// separate field that can be set on its own.
        /// </summary>
        public long? ManufacturerId { get; set; }

        public string ManufacturerNumber { get; set; }

        public long? WholeSalerId { get; set; }

        public string WholeSalerNumber { get; set; }

        public long? AlternativeWholeSalerId { get; set; }

        public string AlternativeWholeSalerNumber { get; set; }

        /// <summary>
        /// Cost and Retail are non-nullable decimals, so a price that is left out arrives as 0
        /// rather than null.
        /// </summary>
        public decimal Cost { get; set; }

        public decimal Retail { get; set; }

        public string UnitOfMeasure { get; set; }

        public string UPC { get; set; }

        [NotMapped]
        public string AlternativeWholeSalerViz { get; set; }

        [NotMapped]
        public string ManufacturerViz { get; set; }

        [NotMapped]
        public string PartSerialsViz { get; set; }

        [NotMapped]
        public string WholeSalerViz { get; set; }
    }
}
