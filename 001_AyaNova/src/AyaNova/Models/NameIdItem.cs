/*
 * Plain id and name pair; Name starts null until it is assigned.
 */
namespace AyaNova.Models
{
    public class NameIdItem
    {
        public long Id { get; set; }
        public string Name { get; set; } = null!;
    }
}
