/*
 * Records a review of another object, named by the AType and ObjectId pair, for UserId as set by
 * AssignedByUserId. CompletedDate and CompletionNotes hold the outcome.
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
    /// A follow up review of any object, assigned to a user.
    /// </summary>
    public class Review : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Review; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public DateTime ReviewDate { get; set; }

        /// <summary>
        /// Nullable, so an open review can have no completion date.
        /// </summary>
        public DateTime? CompletedDate { get; set; }

        public string CompletionNotes { get; set; }

        public long UserId { get; set; }

        public long AssignedByUserId { get; set; }

        /// <summary>
        /// Neither member is Required. An omitted ObjectId is 0.
        /// </summary>
        public AyaType AType { get; set; }

        public long ObjectId { get; set; }

        public Review()
        {
            // New instances default to the current UTC time. Newtonsoft runs this constructor
            // before setting properties, so a ReviewDate present in the JSON replaces the default.
            ReviewDate = DateTime.UtcNow;
        }
    }
}
