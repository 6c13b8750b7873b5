using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// Custom pick list template; Id is the AyaType number of the list.
    /// </summary>
    public class PickListTemplate
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public string Template { get; set; }
    }
}
