using System;
using System.ComponentModel.DataAnnotations;
using AyaNova.Biz;

namespace AyaNova.Models
{

    /// <summary>
    /// QUOTE STATUS
    /// </summary>
    public class QuoteStatus
    {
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
        //     Unique Name for this object
        [Required]
        public string Name { get; set; }


        //
        // Summary:
        //     Should this status be available for use
        public bool Active { get; set; }

        public String Notes { get; set; }

        //
        // Summary:
        //     Status html color
        [MaxLength(12)]
        public string Color { get; set; }

        /// <summary>
        /// Role bitmasks combined from AuthorizationRoles flags, the same way the KPIs build
        /// AllowedRoles.
        /// </summary>
        public AuthorizationRoles SelectRoles { get; set; }
        public AuthorizationRoles RemoveRoles { get; set; }



        public bool Completed { get; set; }

        public bool Locked { get; set; }

        public QuoteStatus()
        {
            // New statuses default to this color, which fits the 12-character limit on Color.
            Color = "#ffffffff";
        }
    }



}
