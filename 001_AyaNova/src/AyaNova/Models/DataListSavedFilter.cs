using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// Saved filter for datalist associated with a specific datalist
    /// </summary>
    public class DataListSavedFilter
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Concurrency token
        /// </summary>
        public uint Concurrency { get; set; }

        /// <summary>
        /// User who's attached to the saved view
        /// </summary>
        [Required]
        public long UserId { get; set; }

        /// <summary>
        /// Filter Name
        /// </summary>
        [Required]
        [MaxLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// Public, displayed for all users
        /// </summary>
        [Required]
        public bool Public { get; set; }

        /// <summary>
        /// Default filter show this by default when starting this list
        /// </summary>
        [Required]
        public bool DefaultFilter { get; set; }

        /// <summary>
        /// Key that identifies the datalist
        /// </summary>
        [Required]
        [MaxLength(255)]
        public string ListKey { get; set; }

        /// <summary>
        /// The filter in JSON
        /// </summary>
        public string Filter { get; set; }



    }
}
