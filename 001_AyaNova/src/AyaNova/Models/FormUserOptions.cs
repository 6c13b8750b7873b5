using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    //Stores user options that default format the export dialog
    public class FormUserOptions
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }
        [Required]
        [MaxLength(255)]
        public string FormKey { get; set; }
        /// <summary>
        /// Options is required text. UserId ties each options row to a user alongside its FormKey.
        /// </summary>
        [Required]
        public string Options { get; set; }
        public long UserId { get; set; }
    }
}
