/*
 * Holds one named set of UI text: a Translation row owns its TranslationItem rows, each pairing a
 * key with display text. The item list starts empty, so items can be added to a new translation
 * without a null check.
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
    /// A set of UI text in one language.
    /// </summary>
    public class Translation
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string BaseLanguage { get; set; }

        public bool Stock { get; set; }

        public bool CjkIndex { get; set; }

        public List<TranslationItem> TranslationItems { get; set; } = new List<TranslationItem>();
    }
}
