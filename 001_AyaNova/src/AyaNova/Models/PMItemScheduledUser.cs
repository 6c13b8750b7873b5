/*
 * Holds one scheduling of a user onto a preventive maintenance item as a stored entity sent as
 * JSON, tied to its item through PMItemId and the PMItem navigation. The user and the service rate
 * are optional ids with unstored Viz texts, so an entry can hold an estimate with no user
 * assigned.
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
    /// A user scheduled onto a preventive maintenance item with an estimated quantity.
    /// </summary>
    public class PMItemScheduledUser : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public System.Nullable<long> UserId { get; set; }
        [NotMapped]
        public string UserViz { get; set; }

        /// <summary>
        /// Non-nullable, so an omitted estimate binds as 0.
        /// </summary>
        [Required]
        public decimal EstimatedQuantity { get; set; }

        /// <summary>
        /// Both dates are optional.
        /// </summary>
        public System.Nullable<DateTime> StartDate { get; set; }

        public System.Nullable<DateTime> StopDate { get; set; }

        public System.Nullable<long> ServiceRateId { get; set; }
        [NotMapped]
        public string ServiceRateViz { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }


        [Required]
        public long PMItemId { get; set; }


        [JsonIgnore]
        public PMItem PMItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemScheduledUser; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
