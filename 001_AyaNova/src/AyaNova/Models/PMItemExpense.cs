/*
 * Holds one expense line of a preventive maintenance item as a stored entity that is also sent as
 * JSON; PMItemId and the PMItem navigation tie it to its parent item. Unlike the item, it declares
 * Name as a stored, serialized field, while its Tags and AyaType exist only for
 * ICoreBizObjectModel.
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
    /// An expense entered against one preventive maintenance item.
    /// </summary>
    public class PMItemExpense : ICoreBizObjectModel
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        [Required]
        public decimal TotalCost { get; set; }

        [Required]
        public decimal ChargeAmount { get; set; }

        [Required]
        public decimal TaxPaid { get; set; }

        public System.Nullable<long> ChargeTaxCodeId { get; set; }
        [NotMapped]
        public string TaxCodeViz { get; set; }

        /// <summary>
        /// Both flags start false, as a bool would anyway, so a posted expense that omits them is
        /// neither reimbursed nor charged to the customer.
        /// </summary>
        public bool ReimburseUser { get; set; } = false;

        public System.Nullable<long> UserId { get; set; }
        [NotMapped]
        public string UserViz { get; set; }

        public bool ChargeToCustomer { get; set; } = false;
        /// <summary>
        /// These are not columns: a value set here goes out in the JSON but is not saved.
        /// </summary>
        [NotMapped]
        public decimal TaxAViz { get; set; }
        [NotMapped]
        public decimal TaxBViz { get; set; }
        [NotMapped]
        public decimal LineTotalViz { get; set; }





        [Required]
        public long PMItemId { get; set; }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PMItemExpense; } }



        [JsonIgnore]
        public PMItem PMItem { get; set; }



    }//eoc
}//eons
