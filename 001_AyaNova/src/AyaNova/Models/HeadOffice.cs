/*
 * Holds a head office record with its account number, up to five phone numbers, postal and street
 * addresses, map coordinates and an optional contract. It implements ICoreBizObjectModel through
 * Id, Name, Tags, CustomFields and a fixed AyaType, so shared event and search code can handle it
 * like any other core business object.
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
    /// Head office of one or more customers.
    /// </summary>
    public class HeadOffice : ICoreBizObjectModel
    {
        /// <summary>
        /// Computed, and marked NotMapped and JsonIgnore, so it is neither stored nor serialized;
        /// it always reports HeadOffice to shared code.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.HeadOffice; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new head office never has null Tags.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        public string WebAddress { get; set; }

        public string AccountNumber { get; set; }

        /// <summary>
        /// ContractExpires and ContractId are both nullable, so a head office can exist with no
        /// contract at all.
        /// </summary>
        public DateTime? ContractExpires { get; set; }

        public long? ContractId { get; set; }

        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

        public string Phone3 { get; set; }

        public string Phone4 { get; set; }

        public string Phone5 { get; set; }

        public string EmailAddress { get; set; }

        public string PostAddress { get; set; }

        public string PostCity { get; set; }

        public string PostRegion { get; set; }

        public string PostCountry { get; set; }

        public string PostCode { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public string AddressPostal { get; set; }

        /// <summary>
        /// NotMapped display text for the contract; it is not stored, so it stays null unless code
        /// fills it before the object is returned.
        /// </summary>
        [NotMapped]
        public string ContractViz { get; set; }
    }
}
