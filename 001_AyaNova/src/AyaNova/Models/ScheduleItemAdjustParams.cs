/*
 * Identifies a scheduled item by type and id, and gives its new start, end and optional user.
 */
using System;
using AyaNova.Biz;

namespace AyaNova.Models
{
    public class ScheduleItemAdjustParams
    {
        public AyaType Type { get; set; }
        public long Id { get; set; }
        public long? UserId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
