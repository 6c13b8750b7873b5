/*
 * Records labour on a quote item: an optional user, start and stop times, a service rate, a billed
 * quantity and a no-charge quantity, plus an optional tax code and price override. Cost, list
 * price, price, net, taxes and line total exist only as NotMapped Viz fields here, so they are
 * sent in JSON but never stored.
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
    /// Labour time booked on a quote item.
    /// </summary>
    public class QuoteItemLabor : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public System.Nullable<long> UserId { get; set; }
        [NotMapped]
        public string UserViz { get; set; }

        /// <summary>
        /// Both dates are nullable, and nothing in this class checks that the stop time comes after
        /// the start.
        /// </summary>
        public System.Nullable<DateTime> ServiceStartDate { get; set; }

        public System.Nullable<DateTime> ServiceStopDate { get; set; }

        public System.Nullable<long> ServiceRateId { get; set; }
        [NotMapped]
        public string ServiceRateViz { get; set; }

        public string ServiceDetails { get; set; }

        /// <summary>
        /// The billed and no-charge quantities are separate required decimals, and each defaults to
        /// 0.
        /// </summary>
        [Required]
        public Decimal ServiceRateQuantity { get; set; }

        [Required]
        public Decimal NoChargeQuantity { get; set; }

        public System.Nullable<long> TaxCodeSaleId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }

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

        [Required]
        public long QuoteItemId { get; set; }


        [JsonIgnore]
        public QuoteItem QuoteItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.QuoteItemLabor; } }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();


    }//eoc
}//eons
