/*
 * Holds a purchase order header and its PurchaseOrderItem lines. Stored fields cover the vendor,
 * an optional drop-ship customer and project, the order and expected-receive dates, a Status
 * value, a Serial and two free-text fields. The long run of NotMapped members is display and state
 * data: Viz strings and coordinates for the vendor and the drop-ship customer, plus the Has flags.
 * None of these are stored, but they lack JsonIgnore, so they are sent to and accepted from
 * clients, and a client-supplied value in them never reaches the database.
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
    /// A purchase order to a vendor.
    /// </summary>
    public class PurchaseOrder : ICoreBizObjectModel
    {
        /// <summary>
        /// Fixed to PurchaseOrder and hidden from both storage and JSON.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PurchaseOrder; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        /// <summary>
        /// A plain long with no generation in this class, so it stays 0 until something assigns it.
        /// </summary>
        public long Serial { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public string VendorMemo { get; set; }

        /// <summary>
        /// Nullable, so an order need not name a drop-ship customer.
        /// </summary>
        public long? DropShipToCustomerId { get; set; }

        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Non-nullable and not marked Required, so an unset vendor arrives as 0 without a
        /// validation error.
        /// </summary>
        public long VendorId { get; set; }

        /// <summary>
        /// Both dates are nullable, so an order can be saved with either one unset.
        /// </summary>
        public DateTime? OrderedDate { get; set; }

        public DateTime? ExpectedReceiveDate { get; set; }

        /// <summary>
        /// An enum, so an omitted status deserializes to the enum's zero value.
        /// </summary>
        public PurchaseOrderStatus Status { get; set; }

        public long? ProjectId { get; set; }

        public string Text1 { get; set; }

        public string Text2 { get; set; }

        /// <summary>
        /// Kept in memory only; neither stored nor serialized.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        public string DropShipToCustomerAddressPostalViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerAddressViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerCityViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerCountryViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerEmailAddressViz { get; set; }

        /// <summary>
        /// Coordinates are nullable decimals, so a missing location stays null rather than 0.
        /// </summary>
        [NotMapped]
        public decimal? DropShipToCustomerLatitudeViz { get; set; }

        [NotMapped]
        public decimal? DropShipToCustomerLongitudeViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPhone1Viz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPhone2Viz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPhone3Viz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPhone4Viz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPhone5Viz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPostAddressViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPostCityViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPostCodeViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPostCountryViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerPostRegionViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerRegionViz { get; set; }

        [NotMapped]
        public string DropShipToCustomerViz { get; set; }

        /// <summary>
        /// The Has flags are state for the client; they are not stored and stay false when nothing
        /// sets them.
        /// </summary>
        [NotMapped]
        public bool HasPartRequest { get; set; }

        [NotMapped]
        public bool HasReceipt { get; set; }

        [NotMapped]
        public bool HasSelectableWarehouses { get; set; }

        [NotMapped]
        public bool HasTaxes { get; set; }

        [NotMapped]
        public bool HasUnreceived { get; set; }

        [NotMapped]
        public bool HasVendorNumber { get; set; }

        [NotMapped]
        public string ProjectViz { get; set; }

        [NotMapped]
        public string StatusViz { get; set; }

        [NotMapped]
        public string VendorAccountNumberViz { get; set; }

        [NotMapped]
        public string VendorAddressPostalViz { get; set; }

        [NotMapped]
        public string VendorAddressViz { get; set; }

        [NotMapped]
        public string VendorAlertNotesViz { get; set; }

        [NotMapped]
        public string VendorCityViz { get; set; }

        [NotMapped]
        public string VendorContactNotesViz { get; set; }

        [NotMapped]
        public string VendorContactViz { get; set; }

        [NotMapped]
        public string VendorCountryViz { get; set; }

        [NotMapped]
        public string VendorEmailAddressViz { get; set; }

        [NotMapped]
        public decimal? VendorLatitudeViz { get; set; }

        [NotMapped]
        public decimal? VendorLongitudeViz { get; set; }

        [NotMapped]
        public string VendorPhone1Viz { get; set; }

        [NotMapped]
        public string VendorPhone2Viz { get; set; }

        [NotMapped]
        public string VendorPhone3Viz { get; set; }

        [NotMapped]
        public string VendorPhone4Viz { get; set; }

        [NotMapped]
        public string VendorPhone5Viz { get; set; }

        [NotMapped]
        public string VendorPostAddressViz { get; set; }

        [NotMapped]
        public string VendorPostCityViz { get; set; }

        [NotMapped]
        public string VendorPostCodeViz { get; set; }

        [NotMapped]
        public string VendorPostCountryViz { get; set; }

        [NotMapped]
        public string VendorPostRegionViz { get; set; }

        [NotMapped]
        public string VendorRegionViz { get; set; }

        [NotMapped]
        public string VendorViz { get; set; }

        /// <summary>
        /// Starts empty; each item hides its PurchaseOrder back-reference from JSON, so the order
        /// serializes its lines without looping.
        /// </summary>
        public List<PurchaseOrderItem> Items { get; set; } = new List<PurchaseOrderItem>();
    }
}
