/*
 * Stores one key and its display text, tied to its parent Translation by TranslationId.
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
    /// One key and its display text in a translation.
    /// </summary>
    public class TranslationItem
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long TranslationId { get; set; }

        [Required]
        public string Key { get; set; }

        [Required]
        public string Display { get; set; }

        /// <summary>
        /// Kept out of JSON, so serializing a Translation with its items does not follow each item
        /// back to the parent.
        /// </summary>
        [JsonIgnore]
        public Translation Translation { get; set; }
    }
}
