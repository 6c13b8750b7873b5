/*
 * Describes a work order header: the customer, optional project, contract, quote and PM origins,
 * dates, signatures, two address sets and the last status id, with Items and States as child
 * lists. Stored fields go to the database. The many [NotMapped] members are filled in memory, and
 * all of them except Name and AyaType are still written to JSON, so they travel with the record
 * without being saved. CreatedDate is set at construction and replaced by any stored or posted
 * value.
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
    /// WORK ORDER header. Items hold the lines, States the status history.
    /// </summary>
    public class WorkOrder : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.WorkOrder; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        /// <summary>
        /// A non-nullable long separate from Id; it is 0 on a new object until set.
        /// </summary>
        public long Serial { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public long CustomerId { get; set; }

        public long? ProjectId { get; set; }

        public long? LastStatusId { get; set; }

        public long? ContractId { get; set; }

        public string InternalReferenceNumber { get; set; }

        public string CustomerReferenceNumber { get; set; }

        public string CustomerContactName { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? ServiceDate { get; set; }

        public DateTime? CompleteByDate { get; set; }

        public string InvoiceNumber { get; set; }

        public string CustomerSignature { get; set; }

        public string CustomerSignatureName { get; set; }

        public DateTime? CustomerSignatureCaptured { get; set; }

        public string TechSignature { get; set; }

        public string TechSignatureName { get; set; }

        public DateTime? TechSignatureCaptured { get; set; }

        /// <summary>
        /// A TimeSpan that is zero on a new object; it is stored as a value, not computed here.
        /// </summary>
        public TimeSpan DurationToCompleted { get; set; }

        public bool Onsite { get; set; }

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

        /// <summary>
        /// Nullable; null means no source id is set, and the same holds for FromPMId.
        /// </summary>
        public long? FromQuoteId { get; set; }

        public long? FromPMId { get; set; }

        public string AddressPostal { get; set; }

        [NotMapped]
        public string AlertViz { get; set; }

        [NotMapped]
        public string ContractViz { get; set; }

        [NotMapped]
        public string CustomerEmailAddressViz { get; set; }

        [NotMapped]
        public string CustomerPhone1Viz { get; set; }

        [NotMapped]
        public string CustomerPhone2Viz { get; set; }

        [NotMapped]
        public string CustomerPhone3Viz { get; set; }

        [NotMapped]
        public string CustomerPhone4Viz { get; set; }

        [NotMapped]
        public string CustomerPhone5Viz { get; set; }

        [NotMapped]
        public string CustomerTechNotesViz { get; set; }

        [NotMapped]
        public string CustomerViz { get; set; }

        [NotMapped]
        public string FromPMViz { get; set; }

        [NotMapped]
        public string FromQuoteViz { get; set; }

        /// <summary>
        /// Not stored, but included in JSON.
        /// </summary>
        [NotMapped]
        public AyaTypeId GenCopyAttachmentsFrom { get; set; }

        /// <summary>
        /// Defaults to true and is not stored, so each new or loaded object starts as true until
        /// code sets it to false.
        /// </summary>
        [NotMapped]
        public bool IsCompleteRecord { get; set; } = true;

        /// <summary>
        /// Not stored; it is set in memory and sent in JSON.
        /// </summary>
        [NotMapped]
        public bool IsLockedAtServer { get; set; }

        [NotMapped]
        public string LastStateColorViz { get; set; }

        [NotMapped]
        public bool LastStateCompletedViz { get; set; }

        [NotMapped]
        public bool LastStateLockedViz { get; set; }

        [NotMapped]
        public string LastStateNameViz { get; set; }

        [NotMapped]
        public string LastStateUserViz { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        public string ProjectViz { get; set; }

        /// <summary>
        /// These flags are not stored; they are filled in memory and sent in JSON alongside the
        /// record.
        /// </summary>
        [NotMapped]
        public bool UserCanViewLaborOrTravelRateCosts { get; set; }

        [NotMapped]
        public bool UserCanViewLoanerCosts { get; set; }

        [NotMapped]
        public bool UserCanViewPartCosts { get; set; }

        [NotMapped]
        public bool UserIsRestrictedType { get; set; }

        [NotMapped]
        public bool UserIsSubContractorFull { get; set; }

        [NotMapped]
        public bool UserIsSubContractorRestricted { get; set; }

        [NotMapped]
        public bool UserIsTechRestricted { get; set; }

        /// <summary>
        /// Both lists start empty, so code can add to them on a new object without a null check.
        /// </summary>
        public List<WorkOrderItem> Items { get; set; } = new List<WorkOrderItem>();

        public List<WorkOrderState> States { get; set; } = new List<WorkOrderState>();

        public WorkOrder()
        {
            // For example, a WorkOrder made at 10:00 UTC gets a CreatedDate of 10:00. When EF Core
            // or JSON loading supplies a stored value, it overwrites this one after the
            // constructor runs, while a payload that omits CreatedDate keeps the construction
            // time.
            CreatedDate = DateTime.UtcNow;
        }
    }
}
