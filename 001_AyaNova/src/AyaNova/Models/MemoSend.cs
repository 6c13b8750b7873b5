using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// A memo as posted: the memo and the users it goes to. Ids that are no user id (the migration sends -7)
    /// leave the memo addressed to its own ToId.
    /// </summary>
    public class MemoSend
    {
        public List<long> Users { get; set; } = new List<long>();
        [Required]
        public Memo Memo { get; set; }
    }
}
