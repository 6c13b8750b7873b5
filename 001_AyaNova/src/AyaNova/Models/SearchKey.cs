using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// Links a search word to an object. Written by the aydosearchindex procedure.
    /// </summary>
    public class SearchKey
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long WordId { get; set; }

        public long ObjectId { get; set; }

        public AyaType AType { get; set; }
    }
}
