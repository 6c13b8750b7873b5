/*
 * Holds two tax percentages, A and B, and a TaxOnTax flag, with a name, an active flag and the
 * shared notes, wiki, custom fields and tags.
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
    /// Sales or purchase tax rates.
    /// </summary>
    public class TaxCode : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.TaxCode; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Both percentages are non-nullable decimals, so an omitted value is 0. No range is
        /// checked here.
        /// </summary>
        public decimal TaxAPct { get; set; }

        public decimal TaxBPct { get; set; }

        /// <summary>
        /// A plain bool, so it is false unless it is set.
        /// </summary>
        public bool TaxOnTax { get; set; }
    }
}
