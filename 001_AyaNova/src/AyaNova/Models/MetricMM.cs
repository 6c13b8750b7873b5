/*
 * Holds one snapshot of process memory (allocated bytes, working set, private bytes) and CPU use,
 * keyed by its UTC time t.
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
    /// Server memory and CPU snapshot (taken every minute). t is the key.
    /// </summary>
    public class MetricMM
    {
        /// <summary>
        /// t is the primary key, so two snapshots with the same time cannot both be stored.
        /// </summary>
        [Key]
        public DateTime t { get; set; }

        public long Allocated { get; set; }

        public long WorkingSet { get; set; }

        public long PrivateBytes { get; set; }

        public double CPU { get; set; }

        public MetricMM()
        {
            t = DateTime.UtcNow;
        }

        /// <summary>
        /// Fills every value in one call and stamps t in UTC, the same way the parameterless
        /// constructor does.
        /// </summary>
        public MetricMM(long allocated, long workingSet, long privateBytes, double cpu)
        {
            t = DateTime.UtcNow;
            Allocated = allocated;
            WorkingSet = workingSet;
            PrivateBytes = privateBytes;
            CPU = cpu;
        }
    }
}
