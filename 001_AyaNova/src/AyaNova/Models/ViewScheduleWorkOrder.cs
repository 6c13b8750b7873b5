/*
 * Maps rows of a read-only view of scheduled work order items: who is scheduled, start and stop
 * times, the serial, the customer, and the status and priority colors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// Row of view viewscheduleworkorder.
    /// </summary>
    [Keyless]
    public class ViewScheduleWorkOrder
    {
        public long? WoItemSchedUserId { get; set; }

        public long? SchedUserId { get; set; }

        /// <summary>
        /// Nullable, so a row without times reads as null.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? StopDate { get; set; }

        public long? Serial { get; set; }

        public string CustomerName { get; set; }

        public string WorkOrderStatusColor { get; set; }

        /// <summary>
        /// Null, not false, when the view gives no status for the row.
        /// </summary>
        public bool? WorkOrderStatusCompleted { get; set; }

        public bool? WorkOrderStatusLocked { get; set; }

        public string WorkOrderItemStatusColor { get; set; }

        public string WorkOrderItemPriorityColor { get; set; }
    }
}
