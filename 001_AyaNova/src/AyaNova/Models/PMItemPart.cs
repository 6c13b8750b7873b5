/*
 * Holds one part used on a preventive maintenance item as a stored entity sent as JSON, tied to
 * its item through PMItemId and the PMItem navigation. The part and the warehouse it comes from
 * are both required ids; the sales tax code is optional. Description, Serials, Cost and ListPrice
 * are stored on the entry, while the names, UPC, unit of measure and the price, tax and total
 * figures are unstored Viz values.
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
    /// A part used on a preventive maintenance item, taken from a given warehouse.
    /// </summary>
    public class PMItemPart : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Description { get; set; }

        public string Serials { get; set; }

        [Required]
        public long PartId { get; set; }
        [NotMapped]
        public string PartDescriptionViz { get; set; }
        [NotMapped]
        public string PartNameViz { get; set; }
        [NotMapped]
        public string UpcViz { get; set; }

        /// <summary>
        /// Together with PartId, this makes the entry name both which part it uses and which
        /// warehouse it is drawn from.
        /// </summary>
        [Required]
        public long PartWarehouseId { get; set; }
        [NotMapped]
        public string PartWarehouseViz { get; set; }

        /// to 0.
        /// </summary>
        [Required]
        public Decimal Quantity { get; set; }


        public System.Nullable<long> TaxPartSaleId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }

        public Decimal Cost { get; set; }

        public Decimal ListPrice { get; set; }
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

        /// <summary>
        /// Null means no override, distinct from an override of 0.
        /// </summary>
        public System.Nullable<Decimal> PriceOverride { get; set; }

        [NotMapped]
        public string UnitOfMeasureViz { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [Required]
        public long PMItemId { get; set; }


        [JsonIgnore]
        public PMItem PMItem { get; set; }

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemPart; } }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

    }//eoc
}//eons
