using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// An inventory entry made by the server itself, with the object that caused it (for example
    /// a purchase order receipt).
    /// </summary>
    public class dtInternalPartInventory : dtPartInventory
    {
        public AyaType? SourceType { get; set; }
        public long? SourceId { get; set; }

        public dtInternalPartInventory() { }

        //an entry's input fields (an imported inventory row)
        public dtInternalPartInventory(PartInventory p)
        {
            Description = p.Description;
            PartId = p.PartId;
            PartWarehouseId = p.PartWarehouseId;
            Quantity = p.Quantity;
            SourceType = p.SourceType;
            SourceId = p.SourceId;
        }
    }
}
