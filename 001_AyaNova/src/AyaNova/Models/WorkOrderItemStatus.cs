/*
 * Defines a named work order item status with an active flag, notes and a color string capped at
 * 12 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AyaNova.Biz;
using Newtonsoft.Json;
namespace AyaNova.Models
{
    public class WorkOrderItemStatus
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        [MaxLength(12)]
        public string Color { get; set; }
        /// <summary>
        /// The constructor gives every new status the same 9-character default color string that
        /// the priority model uses; deserialized or loaded values then replace it.
        /// </summary>
        public WorkOrderItemStatus()
        {
            Color = "#ffffffff";
        }
    }//eoc
}//eons
