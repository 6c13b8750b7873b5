/*
 * Holds one registered integration: the app id it is registered under, its name, whether it is
 * active and a free-form data string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// A registered integration application and its data.
    /// </summary>
    public class Integration : ICoreBizObjectModel
    {
        /// <summary>
        /// Fixed to Integration and kept out of storage and JSON by NotMapped and JsonIgnore.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Integration; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public Guid IntegrationAppId { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string IntegrationData { get; set; }

        /// <summary>
        /// Tags is here only for ICoreBizObjectModel; NotMapped and JsonIgnore keep it out of the
        /// database and out of JSON, so it starts as an empty list and is never saved.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
