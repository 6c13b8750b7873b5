/*
 * Summarizes one job: its Guid id, creation and last-action times, name, and status as text.
 */
using System;
namespace AyaNova.Models
{
    public class JobOperationsFetchInfo
    {
        public Guid GId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastAction { get; set; }
        public string Name { get; set; } = null!;
        public string JobStatus { get; set; } = null!;
    }
}
