using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// A serial number of a part in stock.
    /// </summary>
    public class PartSerial
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Serial { get; set; }

        public long PartId { get; set; }
    }
}
