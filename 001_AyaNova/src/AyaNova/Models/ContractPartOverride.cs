using AyaNova.DataList;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable
namespace AyaNova.Models
{
    /// <summary>
    /// Part override override
    /// </summary>
    public class ContractPartOverride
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
        /// Id of related Contract
        /// </summary>
        [Required]
        public long ContractId { get; set; }


        /// <summary>
        /// Percentage value to compute discount or markup
        /// </summary>
        [Required]
        public decimal OverridePct { get; set; }

        /// <summary>
        /// Override apply type
        /// </summary>
        [Required]
        public Biz.ContractOverrideType OverrideType { get; set; }

        /// <summary>
        /// READ ONLY VISUAL describing the override-apply type
        /// </summary>
        [NotMapped]
        public string OverrideTypeViz { get; set; }

        /// <summary>
        /// Tags (used here just so it's possible to add a tag)
        /// </summary>
        [Required]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Contract holds this item in ContractPartOverrideItems, so serializing the back reference
        /// would loop from contract to item and back. Newtonsoft stops on such a self-referencing
        /// loop by default.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public Contract Contract { get; set; }

        /// <summary>
        /// Tags is [Required], so it starts as an empty list. A new override then passes validation
        /// and can take tags without a null check.
        /// </summary>
        public ContractPartOverride()
        {
            // An empty list means no tags. It is not the same as null.
            Tags = new List<string>();
        }
    }
}
