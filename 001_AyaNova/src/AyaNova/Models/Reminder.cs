/*
 * Holds a dated reminder for one user, with a start and stop time and a display color, alongside
 * the shared notes, wiki, custom fields and tags members.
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
    /// A personal schedule reminder.
    /// </summary>
    public class Reminder : ICoreBizObjectModel
    {
        /// <summary>
        /// Computed on read, so the type tag is never stored or sent in JSON.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Reminder; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public string Notes { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Both dates are non-nullable, so an omitted value becomes DateTime.MinValue. This class
        /// does not check that StopDate falls after StartDate.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime StopDate { get; set; }

        public long UserId { get; set; }

        /// <summary>
        /// Required rejects a null or empty string. The default "#ffffff" is 7 characters, within
        /// the 12-character limit.
        /// </summary>
        [Required]
        [MaxLength(12)]
        public string Color { get; set; }

        /// <summary>
        /// Not stored, but still serialized for display.
        /// </summary>
        [NotMapped]
        public string UserViz { get; set; }

        public Reminder()
        {
            Color = "#ffffff";
        }
    }
}
