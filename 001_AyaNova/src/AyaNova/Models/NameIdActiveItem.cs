/*
 * Id and name pair whose nullable Active flag can be left unset.
 */
namespace AyaNova.Models
{
    public class NameIdActiveItem
    {
        public long Id { get; set; }
        public string Name { get; set; } = null!;
        public bool? Active { get; set; }
    }
}
