/*
 * Holds one checklist task of a preventive maintenance item as a stored entity sent as JSON, tied
 * to its item through PMItemId and the PMItem navigation; Name, Tags and AyaType exist only for
 * ICoreBizObjectModel.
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
    /// A checklist task on a preventive maintenance item.
    /// </summary>
    public class PMItemTask : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }


        public int Sequence { get; set; }

        [Required]
        public string Task { get; set; }

        /// <summary>
        /// Starts as Incomplete, so a new task, or a posted one that omits Status, stays incomplete
        /// until it is set.
        /// </summary>
        [Required]
        public WorkOrderItemTaskCompletionType Status { get; set; } = WorkOrderItemTaskCompletionType.Incomplete;

        [NotMapped]
        public string StatusViz { get; set; }

        /// <summary>
        /// Who completed the task and when are optional, and here they are set independently of
        /// Status.
        /// </summary>
        public System.Nullable<long> CompletedByUserId { get; set; }
        [NotMapped]
        public string CompletedByUserViz { get; set; }

        public System.Nullable<DateTime> CompletedDate { get; set; }





        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }
        [Required]
        public long PMItemId { get; set; }


        [JsonIgnore]
        public PMItem PMItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemTask; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
