/*
 * Links one part to one assembly with a quantity; PartAssemblyId is the stored key, and
 * PartAssembly is the navigation back to the owner.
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
    /// One part and its quantity in a part assembly.
    /// </summary>
    public class PartAssemblyItem
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long PartAssemblyId { get; set; }

        public long PartId { get; set; }

        /// <summary>
        /// A non-nullable decimal, so a quantity that is left out becomes 0.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Display-only name, not stored.
        /// </summary>
        [NotMapped]
        public string PartNameViz { get; set; }

        /// <summary>
        /// Hidden from JSON so the line does not serialize the parent that already lists it.
        /// </summary>
        [JsonIgnore]
        public PartAssembly PartAssembly { get; set; }
    }
}
