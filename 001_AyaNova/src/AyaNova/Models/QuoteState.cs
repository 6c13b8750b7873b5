using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AyaNova.Biz;
using Newtonsoft.Json;

namespace AyaNova.Models
{

    /// <summary>
    /// QUOTE STATE
    /// </summary>
    public class QuoteState : ICoreBizObjectModel
    {


        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }


        /// <summary>
        /// Not stored, but sent in JSON. It carries a quote concurrency value alongside this
        /// state row.
        /// </summary>
        [NotMapped]
        public uint NewQuoteConcurrency { get; set; }

        /// <summary>
        /// Returns the QuoteStatus type rather than a type of its own, as WorkOrderState does.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.QuoteStatus; } }

        //
        // Summary:
        //     Gets or sets the unique database table identifier for this object
        public long Id { get; set; }

        //
        // Summary:
        //     Gets or sets the concurrency token for this record version, updated by the model
        public uint Concurrency { get; set; }

        //
        // Summary:
        //     When this status was set
        public DateTime Created { get; set; } = DateTime.UtcNow;

        //
        // Summary:
        //     Quote on which this status applies

        [Required]
        public long QuoteId { get; set; }


        //
        // Summary:
        //     Status that was set
        [Required]
        public long QuoteStatusId { get; set; }


        /// <summary>
        /// Tags are neither stored nor serialized for state rows; the empty list keeps the member
        /// non-null.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

        //
        // Summary:
        //     User who set the status
        public long UserId { get; set; }

        [NotMapped]
        public string UserViz { get; set; }



        /// <summary>
        /// Name, color, completed and locked are copied from the status for display and are not
        /// stored on the state row.
        /// </summary>
        [NotMapped]
        public string NameViz { get; set; }


        [NotMapped]
        public string ColorViz { get; set; }

        [NotMapped]
        public bool CompletedViz { get; set; }

        [NotMapped]
        public bool LockedViz { get; set; }



    }



}
