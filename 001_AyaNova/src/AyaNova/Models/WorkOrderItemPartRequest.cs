/*
 * Records a request for a quantity of a part from a warehouse on a work order item. It also
 * carries an optional purchase order item, an optional requesting user and a received amount. The
 * part, user, warehouse and purchase order text, id and date values beside these are NotMapped, so
 * only the ids, amounts and request date are stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    public class WorkOrderItemPartRequest : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }


        /// <summary>
        /// Stamped with the current UTC time whenever an instance is built, including during
        /// deserialization. A RequestDate in the JSON then overwrites it; if the payload omits it,
        /// the request keeps the time it was deserialized.
        /// </summary>
        public DateTime RequestDate { get; set; } = DateTime.UtcNow;

        [Required]
        public long WorkOrderItemId { get; set; }

        [Required]
        public long PartId { get; set; }

        [Required]
        public long PartWarehouseId { get; set; }

        [Required]
        public Decimal Quantity { get; set; }

        /// <summary>
        /// Nullable, so a request can exist with no purchase order item linked.
        /// </summary>
        public System.Nullable<long> PurchaseOrderItemId { get; set; }

        public System.Nullable<long> RequestedByUserId { get; set; }

        /// <summary>
        /// Stored alongside Quantity; as a decimal it starts at 0.
        /// </summary>
        [Required]
        public Decimal Received { get; set; }

        [NotMapped]
        public string PartNameViz { get; set; }
        [NotMapped]
        public string PartDescriptionViz { get; set; }
        [NotMapped]
        public string UpcViz { get; set; }

        [NotMapped]
        public string RequestedByUserViz { get; set; }

        [NotMapped]
        public string PurchaseOrderViz { get; set; }
        /// <summary>
        /// A purchase order id held only in memory and JSON, separate from the stored
        /// PurchaseOrderItemId.
        /// </summary>
        [NotMapped]
        public System.Nullable<long> PurchaseOrderIdViz { get; set; }

        [NotMapped]
        public System.Nullable<DateTime> PurchaseOrderDateViz { get; set; }

        [NotMapped]
        public System.Nullable<DateTime> PurchaseOrderExpectedDateViz { get; set; }
        [NotMapped]
        public string PartWarehouseViz { get; set; }

        [JsonIgnore]
        public WorkOrderItem WorkOrderItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.WorkOrderItemPartRequest; } }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
