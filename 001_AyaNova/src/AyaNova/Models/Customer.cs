using AyaNova.DataList;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


#nullable disable
namespace AyaNova.Models
{
    /// <summary>
    /// Customers
    /// </summary>
    public class Customer : ICoreBizObjectModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Concurrency token
        /// </summary>
        public uint Concurrency { get; set; }

        /// <summary>
        /// Identifier
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Wiki
        /// </summary>
        public string Wiki { get; set; }

        /// <summary>
        /// Custom fields (json blob)
        /// </summary>
        public string CustomFields { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        public List<string> Tags { get; set; }


        /// <summary>
        /// Web address
        /// </summary>
        public string WebAddress { get; set; }

        #region Customer specific object members

        /// <summary>
        /// Alert (based on response code, can't say but customer has ALERT)
        /// </summary>
        public string AlertNotes { get; set; }

        /// <summary>
        /// If customer has a HQ indicates HQ owns the entire contract for this local site
        /// </summary>
        public bool BillHeadOffice { get; set; }

        /// <summary>
        /// Optional head office or main location for this customer
        /// </summary>
        public long? HeadOfficeId { get; set; }
        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string HeadOfficeViz { get; set; }


        /// <summary>
        /// Technician alert notes
        /// </summary>
        public string TechNotes { get; set; }


        /// <summary>
        /// Web portal access account number
        /// </summary>
        public string AccountNumber { get; set; }


        /// <summary>
        /// Optional contract assignment
        /// </summary>
        public long? ContractId { get; set; }
        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string ContractViz { get; set; }

        /// <summary>
        /// Contract expiration date (this is a standard date, no time, not tied to a specific timezone because it's just a date)
        /// </summary>
        public DateTime? ContractExpires { get; set; }


        /// <summary>
        /// READ ONLY VISUAL
        /// </summary>
        [NotMapped]
        public long? LastWorkOrderViz { get; set; }

        /// <summary>
        /// READ ONLY VISUAL
        /// </summary>
        [NotMapped]
        public long? LastWorkOrderCompletedViz { get; set; }

        /// <summary>
        /// READ ONLY VISUAL
        /// </summary>
        [NotMapped]
        public DateTime? LastServiceDateViz { get; set; }

        /// <summary>
        /// READ ONLY VISUAL
        /// </summary>
        [NotMapped]
        public DateTime? LastServiceDateCompletedViz { get; set; }

        /// <summary>
        /// Additional phone 1
        /// </summary>
        public string Phone1 { get; set; }
        /// <summary>
        /// Additional phone 2
        /// </summary>
        public string Phone2 { get; set; }
        /// <summary>
        /// Additional phone 3
        /// </summary>
        public string Phone3 { get; set; }
        /// <summary>
        /// Additional phone 4
        /// </summary>
        public string Phone4 { get; set; }
        /// <summary>
        /// Additional phone 5
        /// </summary>
        public string Phone5 { get; set; }
        /// <summary>
        /// Email address
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Address line 1
        /// </summary>
        public string PostAddress { get; set; }
        /// <summary>
        /// City
        /// </summary>
        public string PostCity { get; set; }
        /// <summary>
        /// Region, State, Province
        /// </summary>
        public string PostRegion { get; set; }
        /// <summary>
        /// Country
        /// </summary>
        public string PostCountry { get; set; }
        /// <summary>
        /// Postal code, zip code
        /// </summary>
        public string PostCode { get; set; }
        /// <summary>
        /// Address line 1
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Address line 2
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// Address line 3 (state, region)
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// Address line 4 (Country)
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Address line 5 (Postal code etc)
        /// </summary>
        public string AddressPostal { get; set; }
        /// <summary>
        /// Latitude
        /// </summary>
        public decimal? Latitude { get; set; }
        /// <summary>
        /// Longitude
        /// </summary>
        public decimal? Longitude { get; set; }

        #endregion
        /// <summary>
        /// A new customer has no head office, contract or expiry date: HeadOfficeId, ContractId and
        /// ContractExpires all start null. Latitude and Longitude are null too, meaning no location
        /// is known. The Viz and LastWorkOrder/LastServiceDate members are not mapped, so they stay
        /// null until something fills them for display; they are never read back from the database.
        /// </summary>
        public Customer()
        {
            // Tags is not [Required] on Customer, but starting with an empty list lets callers add
            // tags without a null check.
            Tags = new List<string>();
            // False is already the bool default, so this only makes the starting value explicit.
            // Billing the head office only has meaning once HeadOfficeId is set.
            BillHeadOffice = false;
        }
        #region Exportable
        /// <summary>
        /// DO NOT EXPORT
        /// </summary>

        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public Biz.AyaType AyaType { get { return Biz.AyaType.Customer; } }
        #endregion

    }
}
