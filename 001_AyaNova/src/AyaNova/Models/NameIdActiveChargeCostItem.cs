/*
 * Id and name with a non-nullable active flag, plus decimal cost and charge values.
 */
namespace AyaNova.Models
{
    public class NameIdActiveChargeCostItem
    {
        public long Id { get; set; }
        public string Name { get; set; } = null!;
        public bool Active { get; set; }
        public decimal Cost { get; set; }
        public decimal Charge { get; set; }
    }
}
