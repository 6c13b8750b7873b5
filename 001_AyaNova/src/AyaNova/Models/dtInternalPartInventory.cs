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
    }
}
