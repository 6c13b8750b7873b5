/*
 * Defines one quote line that is mapped to a database table and serialized to JSON, and owns nine
 * child lists: expenses, labour, loans, parts, scheduled users, tasks, travel, units and outside
 * services. Each child links back through a QuoteItemId and a JsonIgnore'd QuoteItem navigation,
 * and the item reaches its Quote the same way. So serializing an item goes down into its children
 * but never climbs back up.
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
    /// One line of a quote. The child lists below hold its labour, travel, parts and other
    /// entries.
    /// </summary>
    public class QuoteItem : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.QuoteItem; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        [Required]
        public long QuoteId { get; set; }

        public string TechNotes { get; set; }

        /// <summary>
        /// Null means the item has no status. The name and colour beside it are NotMapped, so they
        /// reach clients only through JSON and are never stored.
        /// </summary>
        public System.Nullable<long> WorkOrderItemStatusId { get; set; }
        [NotMapped]
        public string WorkOrderItemStatusNameViz { get; set; }
        [NotMapped]
        public string WorkOrderItemStatusColorViz { get; set; }

        public System.Nullable<long> WorkOrderItemPriorityId { get; set; }
        [NotMapped]
        public string WorkOrderItemPriorityNameViz { get; set; }
        [NotMapped]
        public string WorkOrderItemPriorityColorViz { get; set; }

        public System.Nullable<DateTime> RequestDate { get; set; }

        public bool WarrantyService { get; set; }


        public int Sequence { get; set; }





        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }




        /// <summary>
        /// Unlike Name, Tags is both stored and serialized. It starts as an empty list, so a new
        /// item never has a null list.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
        [JsonIgnore]
        public Quote Quote { get; set; }
        /// <summary>
        /// Each child list also starts empty and has no JsonIgnore, so the children are sent along
        /// with the item.
        /// </summary>
        public List<QuoteItemExpense> Expenses { get; set; } = new List<QuoteItemExpense>();
        public List<QuoteItemLabor> Labors { get; set; } = new List<QuoteItemLabor>();
        public List<QuoteItemLoan> Loans { get; set; } = new List<QuoteItemLoan>();
        public List<QuoteItemPart> Parts { get; set; } = new List<QuoteItemPart>();
        public List<QuoteItemScheduledUser> ScheduledUsers { get; set; } = new List<QuoteItemScheduledUser>();
        public List<QuoteItemTask> Tasks { get; set; } = new List<QuoteItemTask>();
        public List<QuoteItemTravel> Travels { get; set; } = new List<QuoteItemTravel>();
        public List<QuoteItemUnit> Units { get; set; } = new List<QuoteItemUnit>();
        public List<QuoteItemOutsideService> OutsideServices { get; set; } = new List<QuoteItemOutsideService>();

    }//eoc
}//eons
