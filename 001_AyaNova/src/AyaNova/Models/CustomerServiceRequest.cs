using AyaNova.DataList;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;



namespace AyaNova.Models
{
    /// <summary>
    /// Customer service request items like a work ticket before creating a work order
    /// </summary>
    public class CustomerServiceRequest : ICoreBizObjectModel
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
        /// Identifier -  A brief description of the service request or workorder to be, this becomes the workorder description when serviced
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Wiki
        /// </summary>
        public string Wiki { get; set; }

        /// <summary>
        /// Custom fields (json blob)
        /// </summary>
        public string CustomFields { get; set; }


        /// <summary>
        /// Tags
        /// </summary>
        public List<string> Tags { get; set; }


        /// <summary>
        /// Date requested
        /// </summary>
        [Required]
        public DateTime DateRequested { get; set; }




        #region Nullable Related Object references

        /// <summary>
        /// Parent Customer Id
        /// </summary>
        [Required]
        public long CustomerId { get; set; }


        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string CustomerViz { get; set; }



        /// <summary>
        /// Unit Id - nullable
        /// </summary>
        public long? UnitId { get; set; }


        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string UnitViz { get; set; }


        /// <summary>
        /// WorkOrderItem Id - nullable
        /// </summary>
        public long? WorkOrderItemId { get; set; }


        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string WorkOrderSerialViz { get; set; }


        /// <summary>
        /// RequestedByUser Id
        /// </summary>
        [Required]
        public long RequestedByUserId { get; set; }


        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string RequestedByUserViz { get; set; }


        #endregion

        /// <summary>
        /// Reference mark number that the customer has assigned as a reference to this service request and will use for invoicing
        /// </summary>
        public string CustomerReferenceNumber { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        [Required]
        public Biz.CustomerServiceRequestStatus Status { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string StatusViz { get; set; }


        /// <summary>
        /// Priority
        /// </summary>
        [Required]
        public Biz.CustomerServiceRequestPriority Priority { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string PriorityViz { get; set; }

        #region Exportable
        /// <summary>
        /// DO NOT EXPORT
        /// </summary>

        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public Biz.AyaType AyaType { get { return Biz.AyaType.CustomerServiceRequest; } }
        #endregion

        /// <summary>
        /// Constructor so dates and required collections always instantiate
        /// </summary>

        public CustomerServiceRequest()
        {
            // Tags starts empty. UnitId and WorkOrderItemId start null, meaning no unit or work
            // order item is linked. CustomerId and RequestedByUserId start at 0, and [Required] on
            // a long does not reject 0, so callers must set them. Status and Priority start at the
            // zero value of their enums.
            Tags = new List<string>();
            // The request date defaults to the UTC creation time. Stored requests keep their saved
            // date because Entity Framework sets it after construction.
            DateRequested = DateTime.UtcNow;
        }
    }
}
