/*
 * Data model for one timestamped status line tied to a background job through JobId. The
 * constructor fills in a fresh id and the current UTC time.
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
    /// One log line written by a background job.
    /// </summary>
    public class OpsJobLog
    {
        [Key]
        public Guid GId { get; set; }
        public uint Concurrency { get; set; }

        public Guid JobId { get; set; }

        public DateTime Created { get; set; }

        [Required]
        public string StatusText { get; set; }

        public OpsJobLog()
        {
            GId = Guid.NewGuid();
            // UTC, like the Created stamp on a job.
            Created = DateTime.UtcNow;
        }
    }
}
