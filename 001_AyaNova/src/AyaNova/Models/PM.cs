/*
 * Data model for a preventive maintenance record. It holds customer, project and contract
 * references, repeat and generate-ahead schedule settings, service and postal addresses, and its
 * list of PMItem lines. Members marked NotMapped exist only in memory or in JSON, not in the
 * table. The constructor stamps CreatedDate with the current UTC time.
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
    /// Preventive maintenance: a template that generates work orders on a schedule.
    /// </summary>
    public class PM : ICoreBizObjectModel
    {
        /// <summary>
        /// Fixed for this class, so it is computed on read and is neither stored nor serialized.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PM; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long Serial { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public long CustomerId { get; set; }

        public long? ProjectId { get; set; }

        public long? ContractId { get; set; }

        public string InternalReferenceNumber { get; set; }

        public string CustomerReferenceNumber { get; set; }

        public string CustomerContactName { get; set; }

        public DateTime CreatedDate { get; set; }

        public bool Onsite { get; set; }

        /// <summary>
        /// Nullable, so a record with no stop date holds null rather than a sentinel date.
        /// </summary>
        public DateTime? StopGeneratingDate { get; set; }

        public DateTime NextServiceDate { get; set; }

        public DateTime GenerateDate { get; set; }

        public AyaDaysOfWeek ExcludeDaysOfWeek { get; set; }

        public bool Active { get; set; }

        public PMTimeUnit RepeatUnit { get; set; }

        public PMTimeUnit GenerateBeforeUnit { get; set; }

        public int RepeatInterval { get; set; }

        public int GenerateBeforeInterval { get; set; }

        public bool CopyWiki { get; set; }

        public bool CopyAttachments { get; set; }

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
        /// NotMapped and JsonIgnore together keep Name on the in-memory object only.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        /// <summary>
        /// NotMapped but not JsonIgnore, so it travels in JSON while having no table column.
        /// </summary>
        [NotMapped]
        public AyaTypeId GenCopyAttachmentsFrom { get; set; }

        /// <summary>
        /// Defaults to true on every new instance and is never stored.
        /// </summary>
        [NotMapped]
        public bool IsCompleteRecord { get; set; } = true;

        /// <summary>
        /// Starts empty, so lines can be added without a null check.
        /// </summary>
        public List<PMItem> Items { get; set; } = new List<PMItem>();

        public PM()
        {
            CreatedDate = DateTime.UtcNow;
        }
    }
}
