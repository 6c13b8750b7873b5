/*
 * Holds a memo sent from one user (FromId) to another (ToId), with its name, notes, tags, the time
 * it was sent and whether it has been viewed or replied to.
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
    /// Memo sent from one user to another.
    /// </summary>
    public class Memo : ICoreBizObjectModel
    {
        /// <summary>
        /// Fixed to Memo and kept out of storage and JSON by NotMapped and JsonIgnore.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Memo; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        /// <summary>
        /// Starts empty, so Tags is never null on a new memo.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        public DateTime Sent { get; set; }

        public bool Viewed { get; set; }

        public bool Replied { get; set; }

        public long FromId { get; set; }

        public long ToId { get; set; }

        public Memo()
        {
            // Set to the UTC time of construction, so a new memo is dated at creation unless a
            // caller sets Sent.
            Sent = DateTime.UtcNow;
        }
    }
}
