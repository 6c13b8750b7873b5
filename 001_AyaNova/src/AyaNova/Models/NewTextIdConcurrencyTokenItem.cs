/*
 * Sends replacement text for item Id along with its Concurrency value.
 */
namespace AyaNova.Models
{
    public class NewTextIdConcurrencyTokenItem
    {
        public long Id { get; set; }
        public string NewText { get; set; } = null!;
        public uint Concurrency { get; set; }
    }
}
