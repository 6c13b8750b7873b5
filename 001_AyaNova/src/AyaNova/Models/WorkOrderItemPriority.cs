/*
 * Defines a named work order item priority with an active flag and a color string capped at 12
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AyaNova.Models
{
    public class WorkOrderItemPriority
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }


        /// <summary>
        /// The default string is 9 characters, within the 12-character limit.
        /// </summary>
        [MaxLength(12)]
        public string Color { get; set; } = "#ffffffff";
    }//eoc
}//eons
