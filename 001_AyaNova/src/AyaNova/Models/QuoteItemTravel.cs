/*
 * Records travel on a quote item: an optional user, start and stop times, a travel rate, billed
 * and no-charge quantities, a distance, and an optional tax code and price override. As with
 * labour, cost and list price exist only as NotMapped Viz fields, so they are serialized but not
 * stored.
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
    /// Travel time and distance booked on a quote item.
    /// </summary>
    public class QuoteItemTravel : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public System.Nullable<long> UserId { get; set; }
        [NotMapped]
        public string UserViz { get; set; }

        /// <summary>
        /// Both times are nullable, and no order between them is enforced here.
        /// </summary>
        public System.Nullable<DateTime> TravelStartDate { get; set; }

        public System.Nullable<DateTime> TravelStopDate { get; set; }

        public System.Nullable<long> TravelRateId { get; set; }
        [NotMapped]
        public string TravelRateViz { get; set; }

        public string TravelDetails { get; set; }

        /// <summary>
        /// Unlike the labour quantities, these have no Required attribute. As decimals they still
        /// always hold a value, 0 by default.
        /// </summary>
        public decimal TravelRateQuantity { get; set; }

        public decimal NoChargeQuantity { get; set; }

        public System.Nullable<long> TaxCodeSaleId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }

        /// <summary>
        /// Distance is a stored decimal kept beside the quantities, and it is 0 when not supplied.
        /// </summary>
        public Decimal Distance { get; set; }

        /// <summary>
        /// Null leaves no override set, which is not the same as an override of 0.
        /// </summary>
        public System.Nullable<Decimal> PriceOverride { get; set; }


        [NotMapped]
        public Decimal CostViz { get; set; }
        [NotMapped]
        public Decimal ListPriceViz { get; set; }

        [NotMapped]
        public string UnitOfMeasureViz { get; set; }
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
        public long QuoteItemId { get; set; }


        [JsonIgnore]
        public QuoteItem QuoteItem { get; set; }


        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.QuoteItemTravel; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();


    }//eoc
}//eons
