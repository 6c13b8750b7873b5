namespace AyaNova.Models
{
    /// <summary>
    /// Quantity of a part a PM needs from one warehouse.
    /// </summary>
    public class PMRestockListItem
    {
        public long PartId { get; set; }
        public long WarehouseId { get; set; }
        public decimal QuantityRequired { get; set; }
    }
}
