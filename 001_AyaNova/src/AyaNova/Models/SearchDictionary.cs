using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// A word in the search index. Written by the aydosearchindex procedure.
    /// </summary>
    public class SearchDictionary
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        [MaxLength(255)]
        public string Word { get; set; }
    }
}
