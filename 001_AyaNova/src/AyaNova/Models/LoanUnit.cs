/*
 * Holds a loan unit: a unit lent to customers, with its serial, an optional link to a unit record,
 * and two sets of rates for six rental periods from hour to year. It implements
 * ICoreBizObjectModel through Id, Name, Tags, CustomFields and a fixed AyaType.
 * WorkOrderItemLoanId points at a work order loan record, and the NotMapped *Viz members carry
 * display values about a work order loan that are never stored.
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
    /// A unit loaned to customers, with its rates.
    /// </summary>
    public class LoanUnit : ICoreBizObjectModel
    {
        /// <summary>
        /// Fixed to LoanUnit and kept out of storage and JSON by NotMapped and JsonIgnore.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.LoanUnit; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new loan unit never has null Tags.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        public string Serial { get; set; }

        public long? UnitId { get; set; }

        /// <summary>
        /// The Rate*Cost fields and the plain Rate* fields from RateHour on cover the same six
        /// periods; all are decimals, so any rate not set reads 0.
        /// </summary>
        public decimal RateHourCost { get; set; }

        public decimal RateHalfDayCost { get; set; }

        public decimal RateDayCost { get; set; }

        public decimal RateWeekCost { get; set; }

        public decimal RateMonthCost { get; set; }

        public decimal RateYearCost { get; set; }

        public decimal RateHour { get; set; }

        public decimal RateHalfDay { get; set; }

        public decimal RateDay { get; set; }

        public decimal RateWeek { get; set; }

        public decimal RateMonth { get; set; }

        public decimal RateYear { get; set; }

        /// <summary>
        /// Nullable; null when no work order loan record is linked.
        /// </summary>
        public long? WorkOrderItemLoanId { get; set; }

        /// <summary>
        /// The NotMapped *Viz members are not stored; they stay null, or 0 for the quantity, unless
        /// code fills them before the unit is returned.
        /// </summary>
        [NotMapped]
        public string UnitViz { get; set; }

        [NotMapped]
        public string WorkOrderCustomerViz { get; set; }

        [NotMapped]
        public DateTime? WorkOrderDueDateViz { get; set; }

        [NotMapped]
        public DateTime? WorkOrderOutDateViz { get; set; }

        [NotMapped]
        public decimal WorkOrderQuantityViz { get; set; }

        [NotMapped]
        public string WorkOrderRateViz { get; set; }

        [NotMapped]
        public DateTime? WorkOrderReturnDateViz { get; set; }

        [NotMapped]
        public string WorkOrderSerialViz { get; set; }
    }
}
