using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// The stored licence key row. The licence logic itself is in AyaNova.Core.License.
    /// </summary>
    public class License
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public bool LicenseAgree { get; set; }

        public string DbId { get; set; }

        [Required]
        public string Key { get; set; }
    }
}
