using AyaNova.Biz;
using AyaNova.DataList;
using AyaNova.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// General notification  
    /// </summary>
    public class CustomerNotifySubscription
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
        /// Target translation key
        /// </summary>
        [Required]
        public long TranslationId { get; set; }

        /// <summary>
        /// Language override if any
        /// </summary>
        [Required]
        public string LanguageOverride { get; set; }

        /// <summary>
        /// Timezone ID override if any
        /// </summary>
        [Required]
        public string TimeZoneOverride { get; set; }

        /// <summary>
        /// Currency name ID (references the array returned from GarroNex.Currencylist.Name(Name id))
        /// </summary>
        [Required]
        public string CurrencyName { get; set; }

        /// <summary>
        /// Hour12 time format
        /// </summary>
        [Required]
        public bool Hour12 { get; set; }



        /// <summary>
        /// Limits notify to these customer/s
        /// </summary>
        public List<string> CustomerTags { get; set; }

        /// <summary>
        /// TIME SPAN How far in advance of notify should this trigger 
        /// FOR workorder and quote report this is how long before the date the work is scheduled should the email be delivered
        /// </summary>
        public TimeSpan AdvanceNotice { get; set; }

        /// <summary>
        /// Applicable Datalist Report
        /// This must be set for copmletedworkorder and workordershopsupplies events, in fact since no other types make sense it will always
        /// be set when those are the event types
        /// </summary>
        public long? LinkReportId { get; set; }








        /// <summary>
        /// NON CONFIGURABLE, THIS IS SET BASED ON THE EVENT TRIGGER CHOSEN IN THE UI
        /// AyaType is the type of object that will trigger a notify if any
        /// </summary>
        public AyaType AyaType { get; set; }

        /// <summary>
        /// NOT CONFIG OR USER ACCESSIBLE
        /// Notification trigger that causes the notify delivery
        /// </summary>
        [Required]
        public NotifyEventType EventType { get; set; }

        /// <summary>
        /// ID value Object
        /// Specifies a single object or None to ignore 
        /// Such as a target asset ID that will cause this notify to trigger
        /// </summary>
        [Required]
        public long IdValue { get; set; }

        /// <summary>
        /// Decimal VALUE for this monitor to trigger on if any
        /// </summary>
        public decimal DecValue { get; set; }

        /// <summary>
        /// TAGS AS AN CRITERIA TO SEARCH IN
        /// ex: Asset object model tags OR all asset tags
        /// To limit notify to a specific asset model such as notify customer at 3 months prior to warranty expiry for
        /// XYZ model Pianos 
        /// 
        /// ALSO WILL BE APPLIED FOR WORKORDER FINISHED DELIVERY AGGREGATION
        /// so if the workorders tags meet some other tag should it be included in the dataset
        /// Again though the aggregated workorders are delivered to a specific customer, that's the recipient
        /// This is the criteria to find a workorder batch for them
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Template to populate 
        /// </summary>
        [Required]
        public string Template { get; set; }

        /// <summary>
        /// Email subject
        /// </summary>
        [Required]
        public string Subject { get; set; }

        /// <summary>
        /// an age value
        /// this can be a workorder age since created or the age of a quote since last touched for example
        /// 
        /// </summary>
        public TimeSpan AgeValue { get; set; }

        /// <summary>
        /// Constructor so dates and required collections always instantiate
        /// </summary>
        public CustomerNotifySubscription()
        {
            //Set defaults
            Tags = new List<string>();
            // NoType until the event trigger chosen in the UI sets it. The [Required] strings
            // (LanguageOverride, TimeZoneOverride, CurrencyName, Template, Subject) get no default
            // here and start null. CustomerTags is not created either.
            AyaType = AyaType.NoType;
            // 0 means no single target object, so the subscription is not limited to one id.
            IdValue = 0;
            // Zero means no decimal threshold.
            DecValue = decimal.Zero;
            // Zero means no age criteria.
            AgeValue = TimeSpan.Zero;
            // Zero means no lead time before the scheduled date.
            AdvanceNotice = TimeSpan.Zero;
            // Starts at 0, not null, even though the property is nullable. Code checking for "no
            // report" must treat 0 as unset as well as null.
            LinkReportId = 0;
        }

    }
}
