/*
 * Describes a serialized unit belonging to a customer, with optional links by id to a parent unit,
 * a model, a purchase vendor, a replacing unit and a contract. It also holds warranty, meter and
 * address fields. The *Viz members are not stored: they are filled in memory for display and,
 * lacking JsonIgnore, travel in JSON along with the stored fields.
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
    /// A serialized unit owned by a customer.
    /// </summary>
    public class Unit : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Unit; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Serial is the only required text field in this type, so a null value fails validation
        /// and EF Core makes its column non-nullable.
        /// </summary>
        [Required]
        public string Serial { get; set; }

        public long CustomerId { get; set; }

        /// <summary>
        /// Null means no parent unit is set.
        /// </summary>
        public long? ParentUnitId { get; set; }

        public long? UnitModelId { get; set; }

        public bool UnitHasOwnAddress { get; set; }

        public bool BoughtHere { get; set; }

        public long? PurchasedFromVendorId { get; set; }

        public string Receipt { get; set; }

        public DateTime? PurchasedDate { get; set; }

        public string Description { get; set; }

        public long? ReplacedByUnitId { get; set; }

        public bool OverrideModelWarranty { get; set; }

        /// <summary>
        /// Nullable, so null stands for no length given, which is different from an explicit 0.
        /// </summary>
        public int? WarrantyLength { get; set; }

        public string WarrantyTerms { get; set; }

        public long? ContractId { get; set; }

        public DateTime? ContractExpires { get; set; }

        public bool Metered { get; set; }

        public bool LifeTimeWarranty { get; set; }

        public string Text1 { get; set; }

        public string Text2 { get; set; }

        public string Text3 { get; set; }

        public string Text4 { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Null when no coordinates are set; as a decimal it keeps the entered digits exactly.
        /// </summary>
        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public string AddressPostal { get; set; }

        [NotMapped]
        public string ContractViz { get; set; }

        [NotMapped]
        public string CustomerViz { get; set; }

        /// <summary>
        /// The latest meter values are for display only: they are not stored, and each stays null
        /// when nothing fills it in.
        /// </summary>
        [NotMapped]
        public DateTime? LastMeterDateViz { get; set; }

        [NotMapped]
        public string LastMeterNotesViz { get; set; }

        [NotMapped]
        public long? LastMeterViz { get; set; }

        [NotMapped]
        public DateTime? LastServiceDateCompletedViz { get; set; }

        [NotMapped]
        public DateTime? LastServiceDateViz { get; set; }

        [NotMapped]
        public long? LastWorkOrderCompletedViz { get; set; }

        [NotMapped]
        public long? LastWorkOrderViz { get; set; }

        /// <summary>
        /// Not stored and not in JSON, so it exists only in memory on this object.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        public string ParentUnitViz { get; set; }

        [NotMapped]
        public string PurchasedFromVendorViz { get; set; }

        [NotMapped]
        public string ReplacedByUnitViz { get; set; }

        [NotMapped]
        public string UnitModelNameViz { get; set; }
    }
}
