/*
 * Holds a rate with an account number, a unit label, a cost and a charge, plus active and
 * contract-only flags and the shared notes, wiki, custom fields and tags.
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
    /// A labor rate.
    /// </summary>
    public class ServiceRate : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.ServiceRate; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        /// <summary>
        /// Unlike TaskGroup, these tags are stored and serialized. The list starts empty.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        public string AccountNumber { get; set; }

        public string Unit { get; set; }

        public bool ContractOnly { get; set; }

        /// <summary>
        /// Both amounts are non-nullable, so an omitted value is 0. This class enforces no relation
        /// between cost and charge.
        /// </summary>
        public decimal Cost { get; set; }

        public decimal Charge { get; set; }
    }
}
