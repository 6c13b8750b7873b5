/*
 * Positional record of id, name and default flag, compared by value.
 */
namespace AyaNova.Models
{
    public record NameIdDefaultItem(long Id, string Name, bool Default)
    {
    }
}
