/*
 * One task line that belongs to a TaskGroup through TaskGroupId.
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
    /// One task of a task group.
    /// </summary>
    public class TaskGroupItem
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long TaskGroupId { get; set; }

        /// <summary>
        /// An int that defaults to 0. Nothing here makes it unique within a group.
        /// </summary>
        public int Sequence { get; set; }

        public string Task { get; set; }

        /// <summary>
        /// Kept out of JSON, so serializing an item does not pull in its group.
        /// </summary>
        [JsonIgnore]
        public TaskGroup TaskGroup { get; set; }
    }
}
