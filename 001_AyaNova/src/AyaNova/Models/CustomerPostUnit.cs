namespace AyaNova.Models
{
    /// <summary>
    /// The few unit fields a customer user sends to create a unit.
    /// </summary>
    public class CustomerPostUnit
    {
        public long CustomerId { get; set; }
        public string Serial { get; set; }
        public string Description { get; set; }
        public long? UnitModelId { get; set; }
    }
}
