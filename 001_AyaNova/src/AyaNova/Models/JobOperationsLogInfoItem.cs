/*
 * One timestamped status text line, tied to its job by JobId.
 */
using System;
namespace AyaNova.Models
{
    public class JobOperationsLogInfoItem
    {
        public DateTime Created { get; set; }
        public string StatusText { get; set; } = null!;
        public Guid JobId { get; set; }
    }
}
