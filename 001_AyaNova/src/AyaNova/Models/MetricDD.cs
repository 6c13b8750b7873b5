/*
 * Holds one snapshot of database size and of attachment and utility file sizes, counts and free
 * space, keyed by its time stamp t.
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
    /// Database and file storage size snapshot (taken daily). t is the key.
    /// </summary>
    public class MetricDD
    {
        /// <summary>
        /// t is the primary key, so two snapshots with the same time cannot both be stored.
        /// </summary>
        [Key]
        public DateTime t { get; set; }

        public long DBTotalSize { get; set; }

        public long AttachmentFileSize { get; set; }

        public long AttachmentFileCount { get; set; }

        public long AttachmentFilesAvailableSpace { get; set; }

        public long UtilityFileSize { get; set; }

        public long UtilityFileCount { get; set; }

        public long UtilityFilesAvailableSpace { get; set; }

        public MetricDD()
        {
            // Stamped in UTC at construction, so a new snapshot is keyed by the moment it was
            // made.
            t = DateTime.UtcNow;
        }
    }
}
