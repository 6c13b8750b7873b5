using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// A manual inventory adjustment as posted by a client. The server fills in the date and
    /// running balance when it turns this into a PartInventory entry.
    /// </summary>
    public class dtPartInventory
    {
        [Required]
        public string Description { get; set; }
        public long PartId { get; set; }
        public long PartWarehouseId { get; set; }
        public decimal Quantity { get; set; }
    }
}
