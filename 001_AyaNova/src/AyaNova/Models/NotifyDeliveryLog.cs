/*
 * Records the result of one notification delivery: the subscription and object it was for, when it
 * was processed, whether it failed and the error text.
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
    /// Record of one notification delivery attempt.
    /// </summary>
    public class NotifyDeliveryLog
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public DateTime Processed { get; set; }

        public long ObjectId { get; set; }

        public long NotifySubscriptionId { get; set; }

        public bool Fail { get; set; }

        public string Error { get; set; }

        public NotifyDeliveryLog()
        {
            // Stamped in UTC at construction, so a log entry made with new is dated at creation
            // unless the caller sets Processed.
            Processed = DateTime.UtcNow;
        }
    }
}
