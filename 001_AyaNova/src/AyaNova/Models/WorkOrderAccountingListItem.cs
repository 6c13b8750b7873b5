/*
 * One row of a work order list, with customer, status, project, serial and color details.
 */
using System;
namespace AyaNova.Models
{
    public class WorkOrderAccountingListItem
    {
        public long Id { get; set; }
        public long CustomerId { get; set; }
        public string CustomerName { get; set; } = null!;
        public string WorkorderStatusName { get; set; } = null!;
        public long Serial { get; set; }
        /// <summary>
        /// Nullable, so a work order with no service date still fits in a row.
        /// </summary>
        public DateTime? ServiceDate { get; set; }
        public string Color { get; set; } = null!;
        public string ProjectName { get; set; } = null!;
    }
}
