/*
 * Holds the business-wide settings: contact and address details, work order and scheduling
 * defaults, tax and customer report ids, and the switches for what customer users may do. Each
 * customer right is a bool followed by a tag list for the same right, and AllTags gathers every
 * tag across those lists into one list without duplicates. An instance made with new starts with
 * every tag list empty, UseInventory and AllowScheduleConflicts true, and every other value at its
 * type default.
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
    /// Business-wide settings; a single row with id 1.
    /// </summary>
    public class GlobalBizSettings
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string WebAddress { get; set; }

        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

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

        public bool FilterCaseSensitive { get; set; }

        /// <summary>
        /// Initialized to true, unlike most of the bools, so a settings object built with new has
        /// inventory on until a stored value replaces it.
        /// </summary>
        public bool UseInventory { get; set; } = true;

        /// <summary>
        /// Also true when constructed; the other bools start false.
        /// </summary>
        public bool AllowScheduleConflicts { get; set; } = true;

        /// <summary>
        /// A TimeSpan, so a constructed instance holds TimeSpan.Zero rather than null.
        /// </summary>
        public TimeSpan WorkOrderCompleteByAge { get; set; }

        public int WorkOrderTravelDefaultMinutes { get; set; }

        public int WorkLaborScheduleDefaultMinutes { get; set; }

        public string SignatureTitle { get; set; }

        public string SignatureHeader { get; set; }

        public string SignatureFooter { get; set; }

        public string CustomerServiceRequestInfoText { get; set; }

        /// <summary>
        /// Each CustomerAllow* bool is followed by a *InTags list for the same right; all of those
        /// lists start empty and are read by AllTags.
        /// </summary>
        public bool CustomerAllowCSR { get; set; }

        public List<string> CustomerAllowCSRInTags { get; set; } = new List<string>();

        public bool CustomerAllowCreateUnit { get; set; }

        public List<string> CustomerAllowCreateUnitInTags { get; set; } = new List<string>();

        public bool CustomerAllowViewWO { get; set; }

        public List<string> CustomerAllowViewWOInTags { get; set; } = new List<string>();

        /// <summary>
        /// The five numbered report tag lists and the five CustomerTagWorkOrderReport*Id fields
        /// below share the numbers 1 to 5; only the tag lists are read by AllTags.
        /// </summary>
        public List<string> CustomerWorkOrderReport1Tags { get; set; } = new List<string>();

        public List<string> CustomerWorkOrderReport2Tags { get; set; } = new List<string>();

        public List<string> CustomerWorkOrderReport3Tags { get; set; } = new List<string>();

        public List<string> CustomerWorkOrderReport4Tags { get; set; } = new List<string>();

        public List<string> CustomerWorkOrderReport5Tags { get; set; } = new List<string>();

        public bool CustomerAllowWOWiki { get; set; }

        public List<string> CustomerAllowWOWikiInTags { get; set; } = new List<string>();

        public bool CustomerAllowWOAttachments { get; set; }

        public List<string> CustomerAllowWOAttachmentsInTags { get; set; } = new List<string>();

        public bool CustomerAllowUserSettings { get; set; }

        public List<string> CustomerAllowUserSettingsInTags { get; set; } = new List<string>();

        public bool CustomerAllowNotifyServiceImminent { get; set; }

        public List<string> CustomerAllowNotifyServiceImminentInTags { get; set; } = new List<string>();

        public bool CustomerAllowNotifyCSRAccepted { get; set; }

        public List<string> CustomerAllowNotifyCSRAcceptedInTags { get; set; } = new List<string>();

        public bool CustomerAllowNotifyCSRRejected { get; set; }

        public List<string> CustomerAllowNotifyCSRRejectedInTags { get; set; } = new List<string>();

        public bool CustomerAllowNotifyWOCreated { get; set; }

        public List<string> CustomerAllowNotifyWOCreatedInTags { get; set; } = new List<string>();

        public bool CustomerAllowNotifyWOCompleted { get; set; }

        public List<string> CustomerAllowNotifyWOCompletedInTags { get; set; } = new List<string>();

        public long? TaxPartPurchaseId { get; set; }

        public long? TaxPartSaleId { get; set; }

        public long? TaxRateSaleId { get; set; }

        /// <summary>
        /// Nullable ids, so a report or tax choice that was never set is null rather than 0.
        /// </summary>
        public long? CustomerDefaultWorkOrderReportId { get; set; }

        public long? CustomerTagWorkOrderReport1Id { get; set; }

        public long? CustomerTagWorkOrderReport2Id { get; set; }

        public long? CustomerTagWorkOrderReport3Id { get; set; }

        public long? CustomerTagWorkOrderReport4Id { get; set; }

        public long? CustomerTagWorkOrderReport5Id { get; set; }

        public string AddressPostal { get; set; }

        /// <summary>
        /// Every tag named in the settings (the union of all tag list columns), for the tag repository.
        /// </summary>
        public List<string> AllTags()
        {
            // The result keeps first-seen order: the lists are walked in the order of the array
            // below, and each tag is added only the first time it appears.
            var all = new List<string>();
            // Null lists are skipped, because the setters let a caller assign null even though
            // each list starts empty.
            foreach (var l in new[] { CustomerAllowCSRInTags, CustomerAllowCreateUnitInTags, CustomerAllowViewWOInTags,
                CustomerWorkOrderReport1Tags, CustomerWorkOrderReport2Tags, CustomerWorkOrderReport3Tags, CustomerWorkOrderReport4Tags,
                CustomerWorkOrderReport5Tags, CustomerAllowWOWikiInTags, CustomerAllowWOAttachmentsInTags, CustomerAllowUserSettingsInTags,
                CustomerAllowNotifyServiceImminentInTags, CustomerAllowNotifyCSRAcceptedInTags, CustomerAllowNotifyCSRRejectedInTags,
                CustomerAllowNotifyWOCreatedInTags, CustomerAllowNotifyWOCompletedInTags })
                if (l != null)
                    foreach (var t in l)
                        if (!all.Contains(t)) all.Add(t);
            // Duplicates are dropped with List.Contains, which compares strings ordinally and
            // case-sensitively, so "VIP" and "vip" both stay; for example CSR tags [a, b] and
            // view-work-order tags [b, c] give [a, b, c].
            return all;
        }
    }
}
