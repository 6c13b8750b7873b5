using System;
using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// Delivery log of customer notifications
    /// </summary>
    public class CustomerNotifyDeliveryLog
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
        /// Processed
        /// </summary>
        [Required]
        public DateTime Processed { get; set; }

        /// <summary>
        /// Across all data elements id or value returned that represents the finest resolution
        /// ID returns the record returning the event, such as a workorder ID or TripID etc.
        /// </summary>
        public long ObjectId { get; set; }


        /// <summary>
        /// Id of subscription who's delivery this relates to
        /// </summary>
        [Required]
        public long CustomerNotifySubscriptionId { get; set; }

        /// <summary>
        /// Fail indicator
        /// </summary>
        [Required]
        public bool Fail { get; set; }

        /// <summary>
        /// Error text or null
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Constructor so dates and required collections always instantiate
        /// </summary>
        public CustomerNotifyDeliveryLog()
        {
            // Records the UTC time the log entry was created, which stands as the processing time.
            Processed = DateTime.UtcNow;
            // False and 0 are already the defaults; setting them makes a new entry read as a
            // success not yet tied to an object.
            Fail = false;
            // Stays 0 until set to the id of the record the notification was about.
            ObjectId = 0;
        }

        /// <summary>
        ///  PARENT
        /// </summary>
        public CustomerNotifySubscription CustomerNotifySubscription { get; set; }
    }
}
