using AyaNova.DataList;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable
namespace AyaNova.Models
{
    /// <summary>
    /// Contract Travel Rate 
    /// </summary>
    public class ContractTravelRate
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
        /// Id of related TravelRate
        /// </summary>
        [Required]
        public long TravelRateId { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string TravelRateViz { get; set; }

        /// <summary>
        /// Contract lists this item in TravelRateItems. Ignoring the back reference keeps JSON
        /// output from looping between contract and rate.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public Contract Contract { get; set; }
    }
}
