/*
 * Holds the backup schedule row: whether backups run, the time they run at, how many backup sets
 * to keep and whether attachment files are included in each backup.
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
    /// Backup schedule settings; a single row.
    /// </summary>
    public class GlobalOpsBackupSettings
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public bool Active { get; set; }

        public DateTime BackupTime { get; set; }

        public int BackupSetsToKeep { get; set; }

        public bool BackupAttachments { get; set; }
    }
}
