/*
 * Trial request form whose fields all carry the Required attribute for model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    public class RequestTrial
    {
        public RequestTrial()
        {
            // DbId defaults to a dash, so it still passes Required when the caller omits it.
            DbId = "-";
        }
        [Required]
        public string DbId { get; set; } = null!;
        /// <summary>
        /// Required cannot fail here, since a bool is never null.
        /// </summary>
        [Required]
        public bool Perpetual { get; set; } = false;//FOr stats collected only
        [Required]
        [EmailAddress]
        public string Email { get; set; } = null!;
        [Required]
        public string Company { get; set; } = null!;
        [Required]
        public string Contact { get; set; } = null!;

    }//eoc

}
