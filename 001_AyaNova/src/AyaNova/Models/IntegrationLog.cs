/*
 * Holds one status line written for an integration, tied to it by IntegrationId.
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
    /// A log line written by an integration.
    /// </summary>
    public class IntegrationLog
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public long IntegrationId { get; set; }

        public DateTime Created { get; set; }

        [Required]
        public string StatusText { get; set; }

        public IntegrationLog()
        {
            // Stamped in UTC at construction, so a log line made with new is dated at creation
            // unless the caller overwrites it.
            Created = DateTime.UtcNow;
        }
    }
}
