/*
 * Holds one user's display and contact preferences, linked by UserId and pointing at a Translation
 * by TranslationId.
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
    /// Per user preferences; one row per user.
    /// </summary>
    public class UserOptions
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long UserId { get; set; }

        public long TranslationId { get; set; }

        public string LanguageOverride { get; set; }

        public string TimeZoneOverride { get; set; }

        public string CurrencyName { get; set; }

        public bool Hour12 { get; set; }

        public string EmailAddress { get; set; }

        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

        public string Phone3 { get; set; }

        public string MapUrlTemplate { get; set; }

        /// <summary>
        /// Validation rejects null or anything over 12 characters; the constructor's default keeps
        /// a new object valid.
        /// </summary>
        [Required]
        [MaxLength(12)]
        public string UiColor { get; set; }

        public UserOptions()
        {
            // For example, "#ffffff" is 7 characters, within the 12 allowed; values from JSON or
            // the database replace it after construction.
            UiColor = "#ffffff";
        }
    }
}
