using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// The schema version row written by the schema builder. Read only.
    /// </summary>
    public class SchemaVersion
    {
        public int Schema { get; set; }

        [Required]
        public string Id { get; set; }
    }
}
