using AyaNova.Biz;
using AyaNova.Util;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;



namespace AyaNova.Models
{
    /// <summary>
    /// Seen data as it is created
    /// </summary>
    public class CustomerNotifyEvent
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Concurrency token
        /// </summary>
        public uint Concurrency { get; set; }

        /// <summary>
        /// When this instance was created
        /// </summary>
        [Required]
        public DateTime Created { get; set; }

        /// <summary>
        /// AyaType
        /// </summary>
        public AyaType AyaType { get; set; }


        /// <summary>
        /// Across all data elements id or value returned that represents the finest resolution
        /// ID returns the record returning the event, such as a workorder ID or TripID etc.
        /// </summary>
        public long ObjectId { get; set; }

        /// <summary>
        /// Name of item related to seen such as workorder name and number, PM number and template name etc.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        [Required]
        public NotifyEventType EventType { get; set; }

        /// <summary>
        /// Customer id
        /// </summary>
        [Required]
        public long CustomerId { get; set; }

        /// <summary>
        /// Notify subscription
        /// </summary>
        [Required]
        public long CustomerNotifySubscriptionId { get; set; }


        /// <summary>
        /// Decimal value for the criteria if any
        /// </summary>
        public decimal DecValue { get; set; }

        /// <summary>
        /// The date/time the event occurred which is used for scheduling the triggering of the notification
        /// It could be the same as created which is the default but delayed notifications like PM's would be set to 
        /// in the future for when they should generate an alert for example
        /// </summary>

        public DateTime EventDate { get; set; }


        /// <summary>
        /// Constructor so dates and required collections always instantiate
        /// </summary>
        public CustomerNotifyEvent()
        {
            // Created and EventDate share one UtcNow reading, so an event fires at creation time
            // unless EventDate is moved. Delayed notifications must set a future EventDate after
            // construction.
            Created = EventDate = DateTime.UtcNow;
            // Zero means no decimal criteria value.
            DecValue = decimal.Zero;
            // NoType until the caller sets the type of the object that raised the event.
            AyaType = AyaType.NoType;
            ObjectId = 0;
            // Name is [Required]. Starting from an empty string keeps it from being null.
            Name = string.Empty;
        }

        /// <summary>
        /// Gives the whole event as single-line JSON, for example in logs.
        /// </summary>
        public override string ToString()
        {
            // Every public property is included, so any property added later shows up in this
            // output too.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
        }
    }


}
