/*
 * Holds one notification shown inside the app to a single user: the object and event it concerns,
 * its text and values, the subscription it came from and whether it has been fetched. The
 * constructor stamps the creation time and gives AyaType and Name non-null starting values.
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
    /// A notification delivered inside the app.
    /// </summary>
    public class InAppNotification
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long UserId { get; set; }

        public DateTime Created { get; set; }

        public AyaType AyaType { get; set; }

        public long ObjectId { get; set; }

        [Required]
        public string Name { get; set; }

        public TimeSpan AgeValue { get; set; }

        public NotifyEventType EventType { get; set; }

        public decimal DecValue { get; set; }

        public long NotifySubscriptionId { get; set; }

        public string Message { get; set; }

        public bool Fetched { get; set; }

        public InAppNotification()
        {
            // UtcNow, so creation times compare the same whatever the server's local time zone.
            Created = DateTime.UtcNow;
            AyaType = AyaType.NoType;
            // Name is Required; starting it as an empty string keeps it non-null on a notification
            // built without one.
            Name = string.Empty;
        }
    }
}
