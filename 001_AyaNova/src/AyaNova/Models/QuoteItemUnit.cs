using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AyaNova.Biz;
using Newtonsoft.Json;

namespace AyaNova.Models
{
    /// <summary>
    /// WORK ORDER ITEM UNIT
    /// </summary>
    public class QuoteItemUnit : ICoreBizObjectModel
    {

        /// <summary>
        /// Neither stored nor sent in JSON; the value only lives on the in-memory object.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        /// <summary>
        /// A fixed type tag computed on read, so it is never stored or serialized.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.QuoteItemUnit; } }

        //
        // Summary:
        //     Gets or sets the unique database table identifier for this object
        public long Id { get; set; }

        //
        // Summary:
        //     Gets or sets the concurrency token for this record version, updated by the model
        public uint Concurrency { get; set; }

        //
        // Summary:
        //     Gets or sets any notes pertinent to this record
        public string Notes { get; set; }

        //
        // Summary:
        //     Gets or sets the wiki content that is associated with this record
        public string Wiki { get; set; }

        //
        // Summary:
        //     Gets or sets the custom fields for this object
        public string CustomFields { get; set; }

        //
        // Summary:
        //     Gets or sets the unit id
        [Required]
        public long UnitId { get; set; }

        /// <summary>
        /// The Viz members are not table columns. They are filled in for display and, unlike the
        /// members marked JsonIgnore, are still sent in JSON.
        /// </summary>
        [NotMapped]
        public string UnitViz { get; set; }

        //
        // Summary:
        //     Gets or sets the quote item that owns this unit
        [Required]
        public long QuoteItemId { get; set; }

        /// <summary>
        /// Kept out of JSON; QuoteItemId carries the link to the owning item.
        /// </summary>
        [JsonIgnore]
        public QuoteItem QuoteItem { get; set; }


        [NotMapped]
        public string UnitModelNameViz { get; set; }

        [NotMapped]
        public string UnitModelVendorViz { get; set; }

        [NotMapped]
        public string UnitDescriptionViz { get; set; }

        [NotMapped]
        public bool UnitMeteredViz { get; set; }

        [NotMapped]
        public string AddressViz { get; set; }
        [NotMapped]
        public string CityViz { get; set; }
        [NotMapped]
        public string RegionViz { get; set; }
        [NotMapped]
        public string CountryViz { get; set; }
        /// <summary>
        /// Nullable, so a unit with no location stays null instead of reading as 0,0.
        /// </summary>
        [NotMapped]
        public decimal? LatitudeViz { get; set; }
        [NotMapped]
        public decimal? LongitudeViz { get; set; }


        /// <summary>
        /// Starts as an empty list, so it is never null on a new instance.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
    }




}
