using AyaNova.DataList;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#nullable disable
namespace AyaNova.Models
{
    /// <summary>
    /// Recordkeeping agreements
    /// </summary>
    public class Contract : ICoreBizObjectModel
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
        /// Identifier
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Wiki
        /// </summary>
        public string Wiki { get; set; }

        /// <summary>
        /// Custom fields (json blob)
        /// </summary>
        public string CustomFields { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Alert (see special instructions...)
        /// </summary>
        public string AlertNotes { get; set; }

        #region Contract specific object members
        /// <summary>
        /// Agreed response time for contract
        /// </summary>
        [Required]
        public TimeSpan ResponseTime { get; set; }

        /// <summary>
        /// READ ONLY VISUAL describing time, days and hours
        /// </summary>
        [NotMapped]
        public string ResponseTimeViz { get; set; }

        /// <summary>
        /// Service rates apply to WorkOrder Items that are already flagged as covered under the contract (not a new price)
        /// </summary>
        [Required]
        public bool ContractServiceRatesOnly { get; set; }

        /// <summary>
        /// Service rates apply to all work performed by the org performing the work, for example subcontrators
        /// </summary>
        [Required]
        public bool ContractTravelRatesOnly { get; set; }

        /// <summary>
        /// Contract override
        /// </summary>
        [Required]
        public decimal PartsOverridePct { get; set; }
        /// <summary>
        /// Contract override apply type
        /// </summary>
        [Required]
        public Biz.ContractOverrideType PartsOverrideType { get; set; }
        /// <summary>
        /// READ ONLY VISUAL describing the override-apply type
        /// </summary>
        [NotMapped]
        public string PartsOverrideTypeViz { get; set; }
        /// <summary>
        /// Contract override
        /// </summary>
        [Required]
        public decimal ServiceRatesOverridePct { get; set; }
        /// <summary>
        /// Contract override apply type
        /// </summary>
        [Required]
        public Biz.ContractOverrideType ServiceRatesOverrideType { get; set; }
        /// <summary>
        /// READ ONLY VISUAL describing the override-apply type
        /// </summary>
        [NotMapped]
        public string ServiceRatesOverrideTypeViz { get; set; }

        /// <summary>
        /// Contract override
        /// </summary>
        [Required]
        public decimal TravelRatesOverridePct { get; set; }
        /// <summary>
        /// Contract override apply type
        /// </summary>
        [Required]
        public Biz.ContractOverrideType TravelRatesOverrideType { get; set; }
        /// <summary>
        /// READ ONLY VISUAL describing the override-apply type
        /// </summary>
        [NotMapped]
        public string TravelRatesOverrideTypeViz { get; set; }

        /// <summary>
        /// Service Rates
        /// </summary>
        public List<ContractServiceRate> ServiceRateItems { get; set; } = new List<ContractServiceRate>();

        /// <summary>
        /// Travel Rates
        /// </summary>
        public List<ContractTravelRate> TravelRateItems { get; set; } = new List<ContractTravelRate>();

        /// <summary>
        /// Part price overrides
        /// </summary>
        public List<ContractPartOverride> ContractPartOverrideItems { get; set; } = new List<ContractPartOverride>();

        /// <summary>
        /// Contract travel rate override items
        /// </summary>
        public List<ContractTravelRateOverride> ContractTravelRateOverrideItems { get; set; } = new List<ContractTravelRateOverride>();

        /// <summary>
        /// Service rate override Items
        /// </summary>
        public List<ContractServiceRateOverride> ContractServiceRateOverrideItems { get; set; } = new List<ContractServiceRateOverride>();
        #endregion

        /// <summary>
        /// New contracts get an empty Tags list; the child rate and override lists already start
        /// empty through their initializers, so none of these collections is null. Fields not set
        /// here keep their type defaults: ResponseTime is TimeSpan.Zero and each OverridePct is 0.
        /// [Required] on value types such as decimal, bool, TimeSpan or the enum can never fail
        /// because they cannot be null, so a zero percentage passes validation.
        /// </summary>
        public Contract()
        {
            // Tags is the only collection without an initializer, so it has to be created here.
            Tags = new List<string>();
        }
        #region Exportable
        /// <summary>
        /// DO NOT EXPORT
        /// </summary>

        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public Biz.AyaType AyaType { get { return Biz.AyaType.Contract; } }
        #endregion
    }
}
