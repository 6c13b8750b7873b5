using System;
using System.ComponentModel.DataAnnotations;
using AyaNova.Biz;

namespace AyaNova.Models
{

    /// <summary>
    /// WORK ORDER STATUS
    /// </summary>
    public class WorkOrderStatus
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



        /// <summary>
        /// The on-time KPI counts a work order as on time only when its last status has Completed
        /// set.
        /// </summary>
        public bool Completed { get; set; }

        public bool Locked { get; set; }

        public WorkOrderStatus()
        {
            // New statuses default to this color, which fits the 12-character limit on Color.
            Color = "#ffffffff";
        }
    }



}
