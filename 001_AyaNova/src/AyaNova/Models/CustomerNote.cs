using AyaNova.DataList;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;



namespace AyaNova.Models
{
    /// <summary>
    /// Notes can be attached to a CUSTOMER for later review of this customer
    /// </summary>
    public class CustomerNote : ICoreBizObjectModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Concurrency token
        /// </summary>
        public uint Concurrency { get; set; }


        /// <summary>
        /// Customer parent object
        /// </summary>
        [Required]
        public long CustomerId { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string CustomerViz { get; set; }

        /// <summary>
        /// Note'er user
        /// </summary>
        [Required]
        public long UserId { get; set; }

        /// <summary>
        /// READ ONLY VISUAL for display in lists vs names
        /// </summary>
        [NotMapped]
        public string UserViz { get; set; }

        /// <summary>
        /// Note date
        /// </summary>
        [Required]
        public DateTime NoteDate { get; set; }
        /// <summary>
        /// Notes
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        public List<string> Tags { get; set; }




        /// <summary>
        /// Constructor so dates and required collections always instantiate
        /// </summary>
        public CustomerNote()
        {
            // The note is stamped with the current UTC time when it is created. Entity Framework
            // assigns stored values after the constructor runs, so loaded notes keep their saved
            // date. A caller that wants a different date must set it after construction.
            NoteDate = DateTime.UtcNow;
            // Starts as an empty list so tags can be added without a null check.
            Tags = new List<string>();
        }
        #region Exportable
        /// <summary>
        /// DO NOT EXPORT
        /// </summary>
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public Biz.AyaType AyaType { get { return Biz.AyaType.CustomerNote; } }
        #endregion


        /// <summary>
        /// Navigation properties are left out of JSON, so only CustomerId and UserId are sent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public Customer Customer { get; set; }

        /// <summary>
        /// The linked user is excluded from JSON for the same reason; UserViz carries the display
        /// name.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public User User { get; set; }

        /// <summary>
        /// Not stored and not serialized. Notes have no name column, so this value only lives in
        /// memory.
        /// </summary>
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Explicit interface member: notes have no custom fields. Reading through
        /// ICoreBizObjectModel always returns null, and writes are discarded.
        /// </summary>
        string ICoreBizObjectModel.CustomFields { get => null; set { } }
    }
}
