/*
 * Data model for one background job row. The constructor gives each new instance a fresh id and
 * sets its creation and earliest start times to the same current UTC time. It also marks the job
 * sleeping, with no subtype, no object type and an empty name.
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
    /// A background job queued for the job processor.
    /// </summary>
    public class OpsJob
    {
        [Key]
        public Guid GId { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public DateTime Created { get; set; }

        public bool Exclusive { get; set; }

        public DateTime StartAfter { get; set; }

        public JobType JobType { get; set; }

        public JobSubType SubType { get; set; }

        public long ObjectId { get; set; }

        public AyaType AType { get; set; }

        public JobStatus JobStatus { get; set; }

        public string JobInfo { get; set; }

        public string Progress { get; set; }

        public OpsJob()
        {
            GId = Guid.NewGuid();
            // A single UTC reading is assigned to both, so by default a new job may start from the
            // moment it is created.
            Created = StartAfter = DateTime.UtcNow;
            JobStatus = JobStatus.Sleeping;
            SubType = JobSubType.NotSet;
            AType = AyaType.NoType;
            Name = string.Empty;
        }
    }
}
