/*
 * Pairs a parent id with the id of one of its child items.
 */
namespace AyaNova.Models
{
    public class ParentAndChildItemId
    {
        public long ParentId { get; set; }
        public long ChildItemId { get; set; }
    }
}
