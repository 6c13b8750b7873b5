using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// Saved datalist view
    /// </summary>
    public class DataListColumnView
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
        /// Key that identifies the datalist
        /// </summary>
        [Required]
        [MaxLength(255)]
        public string ListKey { get; set; }

        /// <summary>
        /// The column view
        /// </summary>
        public string Columns { get; set; }

        /// <summary>
        /// The sorting
        /// </summary>
        public string Sort { get; set; }



    }
}
