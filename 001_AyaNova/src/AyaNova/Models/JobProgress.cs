/*
 * Pairs a progress text with the JobStatus enum value of a job.
 */
using AyaNova.Biz;

namespace AyaNova.Models
{
    public class JobProgress
    {
        public string Progress { get; set; } = default!;
        public JobStatus JobStatus { get; set; }
    }
}
