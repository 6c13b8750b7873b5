/*
 * Stores a named, taggable assembly that owns a list of PartAssemblyItem lines, each pointing back
 * through PartAssemblyId. The Tags and Items lists both start empty, so a new assembly can be
 * filled without null checks.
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
    /// A named group of parts added together.
    /// </summary>
    public class PartAssembly : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PartAssembly; } }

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
        /// Items are serialized with the assembly, while each item hides its back-reference, so the
        /// JSON does not loop.
        /// </summary>
        public List<PartAssemblyItem> Items { get; set; } = new List<PartAssemblyItem>();
    }
}
