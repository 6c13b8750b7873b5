/*
 * Stores a project's name, active flag, optional start and completion dates, optional overseer and
 * account number, along with notes, wiki text, custom fields and tags.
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
    /// A project that work orders, quotes and purchase orders can belong to.
    /// </summary>
    public class Project : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Project; } }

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
        /// Both dates are nullable, so either one can be left unset.
        /// </summary>
        public DateTime? DateStarted { get; set; }

        public DateTime? DateCompleted { get; set; }

        /// <summary>
        /// Optional overseer; ProjectOverseerViz carries a display string for it that is serialized
        /// but not stored.
        /// </summary>
        public long? ProjectOverseerId { get; set; }
        [NotMapped]
        public string ProjectOverseerViz { get; set; }

        public string AccountNumber { get; set; }
    }
}
