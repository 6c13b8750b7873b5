/*
 * Links one object of this system, named by AType and ObjectId, to an item on the integration
 * side, keeping that item's id, name, data and the last sync time.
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
    /// An object linked to an integration.
    /// </summary>
    public class IntegrationItem
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long IntegrationId { get; set; }

        public AyaType AType { get; set; }

        public long ObjectId { get; set; }

        /// <summary>
        /// Required string id of the item on the integration side.
        /// </summary>
        [Required]
        public string IntegrationItemId { get; set; }

        public string IntegrationItemName { get; set; }

        /// <summary>
        /// Nullable; null means no sync time has been stored.
        /// </summary>
        public DateTime? LastSync { get; set; }

        public string IntegrationItemData { get; set; }
    }
}
