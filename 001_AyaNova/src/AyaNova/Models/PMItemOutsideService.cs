/*
 * Holds one outside-repair record of a preventive maintenance item as a stored entity sent as
 * JSON, tied to its item through PMItemId and the PMItem navigation. The unit is a required id;
 * the two vendors and the tax code are optional ids, each paired with an unstored Viz text. The
 * four repair and shipping money fields are stored, while the cost, price, net, tax and total
 * figures travel only as unstored Viz values. Name, Tags and AyaType serve only
 * ICoreBizObjectModel and are not sent.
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
    /// A unit sent out for repair from a preventive maintenance item, with its vendor, tracking and cost
    /// details.
    /// </summary>
    public class PMItemOutsideService : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Notes { get; set; }

        [Required]
        public long UnitId { get; set; }
        [NotMapped]
        public string UnitViz { get; set; }

        /// <summary>
        /// Sent-to and sent-via are separate optional vendor ids, and they may name the same vendor
        /// or neither.
        /// </summary>
        public System.Nullable<long> VendorSentToId { get; set; }
        [NotMapped]
        public string VendorSentToViz { get; set; }

        public System.Nullable<long> VendorSentViaId { get; set; }
        [NotMapped]
        public string VendorSentViaViz { get; set; }

        public string RMANumber { get; set; }

        public string TrackingNumber { get; set; }

        /// <summary>
        /// These are non-nullable decimals, so an omitted amount binds as 0.
        /// </summary>
        [Required]
        public Decimal RepairCost { get; set; }

        [Required]
        public Decimal RepairPrice { get; set; }

        [Required]
        public Decimal ShippingCost { get; set; }

        [Required]
        public Decimal ShippingPrice { get; set; }

        /// <summary>
        /// The sent, expected and return dates are each optional.
        /// </summary>
        public System.Nullable<DateTime> SentDate { get; set; }

        public System.Nullable<DateTime> ETADate { get; set; }

        public System.Nullable<DateTime> ReturnDate { get; set; }

        public System.Nullable<long> TaxCodeId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }
        [NotMapped]
        public Decimal CostViz { get; set; }
        [NotMapped]
        public Decimal PriceViz { get; set; }
        [NotMapped]
        public Decimal NetViz { get; set; }
        [NotMapped]
        public Decimal TaxAViz { get; set; }
        [NotMapped]
        public Decimal TaxBViz { get; set; }
        [NotMapped]
        public Decimal LineTotalViz { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [Required]
        public long PMItemId { get; set; }


        [JsonIgnore]
        public PMItem PMItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemOutsideService; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
