using AyaNova.DataList;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable
namespace AyaNova.Models
{
    /// <summary>
    /// Service Rate 
    /// </summary>
    public class ContractServiceRate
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
        /// Id of related ServiceRate
        /// </summary>
        [Required]
        public long ServiceRateId { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string ServiceRateViz { get; set; }

        /// <summary>
        /// Contract lists this item in ServiceRateItems. Ignoring the back reference keeps JSON
        /// output from looping between contract and rate.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public Contract Contract { get; set; }
    }
}
