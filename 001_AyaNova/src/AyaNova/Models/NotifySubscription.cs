/*
 * Data model for one user's subscription to a notification event. It holds the event and object
 * type to watch, optional value and time thresholds, and the delivery method and address. The only
 * behaviour is the constructor default.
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
    /// A user subscription to a notification event.
    /// </summary>
    public class NotifySubscription
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long UserId { get; set; }

        public AyaType AyaType { get; set; }

        public NotifyEventType EventType { get; set; }

        public TimeSpan AdvanceNotice { get; set; }

        public long IdValue { get; set; }

        public decimal DecValue { get; set; }

        public TimeSpan AgeValue { get; set; }

        public NotifyDeliveryMethod DeliveryMethod { get; set; }

        public string DeliveryAddress { get; set; }

        /// <summary>
        /// Nullable, so a subscription with no linked report holds null rather than 0.
        /// </summary>
        public long? LinkReportId { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public NotifySubscription()
        {
            // Set explicitly, so a new subscription names no object type until one is assigned.
            AyaType = AyaType.NoType;
        }
    }
}
