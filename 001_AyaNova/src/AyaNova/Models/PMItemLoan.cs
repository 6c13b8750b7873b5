/*
 * Holds one loan of a unit under a preventive maintenance item as a stored entity sent as JSON,
 * tied to its item through PMItemId and the PMItem navigation. The loan unit is a required id,
 * while the tax code is optional; each has an unstored Viz text. Cost and ListPrice are stored on
 * the loan itself, while the price, tax and total Viz values are not stored.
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
    /// A loaned unit handed out under a preventive maintenance item.
    /// </summary>
    public class PMItemLoan : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// The out, due and return dates are each optional and independent of one another.
        /// </summary>
        public System.Nullable<DateTime> OutDate { get; set; }

        public System.Nullable<DateTime> DueDate { get; set; }

        public System.Nullable<DateTime> ReturnDate { get; set; }

        public System.Nullable<long> TaxCodeId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }

        [Required]
        public long LoanUnitId { get; set; }
        [NotMapped]
        public string LoanUnitViz { get; set; }

        [Required]
        public Decimal Quantity { get; set; }

        /// <summary>
        /// A required enum; an omitted value binds as the enum value 0.
        /// </summary>
        [Required]
        public LoanUnitRateUnit Rate { get; set; }

        public Decimal Cost { get; set; }

        public Decimal ListPrice { get; set; }

        /// <summary>
        /// Null means no override, distinct from an override of 0.
        /// </summary>
        public System.Nullable<Decimal> PriceOverride { get; set; }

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
        public long PMItemId { get; set; }


        [JsonIgnore]
        public PMItem PMItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemLoan; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
