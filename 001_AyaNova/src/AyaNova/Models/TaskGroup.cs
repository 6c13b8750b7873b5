/*
 * Holds a named list of TaskGroupItem rows in Items. Each item points back through TaskGroupId,
 * and its TaskGroup navigation is hidden from JSON so that serializing the group does not loop.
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
    /// A named list of tasks that can be added to an item.
    /// </summary>
    public class TaskGroup : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.TaskGroup; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Not stored or serialized. The empty list only keeps it non-null.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Starts empty, so a new group never has a null Items list.
        /// </summary>
        public List<TaskGroupItem> Items { get; set; } = new List<TaskGroupItem>();
    }
}
