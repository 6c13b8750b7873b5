using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    public class FormCustom
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }
        /// <summary>
        /// FormKey is limited to 255 characters. Template is optional and may be null.
        /// </summary>
        [Required]
        [MaxLength(255)]
        public string FormKey { get; set; }
        //The custom part of the form meta data for dynamic import and export forms
        public string Template { get; set; }
    }
}
