/*
 * Records one stock movement of a part in a warehouse. Each entry pairs its Quantity with the
 * resulting Balance and with the nullable LastEntryDate and LastBalance. The optional SourceType
 * and SourceId name the object that caused the movement. Name and Tags exist only in memory, while
 * the Viz strings go out in JSON without being stored.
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
    /// One inventory transaction; Balance is the running on-hand quantity of the part in the warehouse.
    /// </summary>
    public class PartInventory : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.PartInventory; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        /// <summary>
        /// Required rejects a null or empty description during validation.
        /// </summary>
        [Required]
        public string Description { get; set; }

        public DateTime EntryDate { get; set; }

        public DateTime? LastEntryDate { get; set; }

        public long PartId { get; set; }

        public long PartWarehouseId { get; set; }

        /// <summary>
        /// SourceType and SourceId are both nullable, so an entry need not name a source.
        /// </summary>
        public AyaType? SourceType { get; set; }

        public long? SourceId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Balance { get; set; }

        public decimal? LastBalance { get; set; }

        /// <summary>
        /// Neither stored nor serialized; kept in memory only.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// The Viz strings are display-only: they are serialized for the client but are not stored.
        /// </summary>
        [NotMapped]
        public string PartDescriptionViz { get; set; }

        [NotMapped]
        public string PartNameViz { get; set; }

        [NotMapped]
        public string PartUpcViz { get; set; }

        [NotMapped]
        public string PartWarehouseViz { get; set; }

        [NotMapped]
        public string SourceTypeViz { get; set; }

        [NotMapped]
        public string SourceViz { get; set; }

        public PartInventory()
        {
            // Stamps the creation time in UTC; a later assignment, such as from JSON binding or a
            // database load, replaces it.
            EntryDate = DateTime.UtcNow;
        }
    }
}
