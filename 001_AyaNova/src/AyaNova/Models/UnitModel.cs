/*
 * Describes a model of unit with an optional vendor, a UPC, introduced and discontinued dates and
 * default warranty settings. VendorViz carries the vendor's display text to the client without
 * being stored.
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
    /// A model of unit.
    /// </summary>
    public class UnitModel : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.UnitModel; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public long? VendorId { get; set; }

        public string UPC { get; set; }

        public bool LifeTimeWarranty { get; set; }

        public DateTime? IntroducedDate { get; set; }

        public bool Discontinued { get; set; }

        /// <summary>
        /// Nullable and stored apart from the Discontinued flag, so the flag can be true while the
        /// date stays null.
        /// </summary>
        public DateTime? DiscontinuedDate { get; set; }

        public int? WarrantyLength { get; set; }

        public string WarrantyTerms { get; set; }

        [NotMapped]
        public string VendorViz { get; set; }
    }
}
