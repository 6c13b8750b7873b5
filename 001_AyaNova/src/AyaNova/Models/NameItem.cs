/*
 * Wraps a single name string, which stays null until it is set.
 */
namespace AyaNova.Models
{
    public class NameItem
    {
        public string Name { get; set; } = null!;
    }
}
