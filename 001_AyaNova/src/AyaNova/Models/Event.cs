using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

using AyaNova.Biz;
#nullable disable

namespace AyaNova.Models
{
    ///<summary>
    ///Event db object, also used as model type
    ///Had to make a ridiculously long name hence the abbreviation to avoid ultra long fields
    ///both in the DB and in the UI and can't use the type name as that's reserved :: "schema.type"
    ///</summary>
    public class Event
    {
        /// <summary>
        /// Stamps Created with the current UTC time so a row always has one unless overwritten.
        /// </summary>
        public Event()
        {
            Created = DateTime.UtcNow;
        }
        /// <summary>
        /// Uses the current UTC time. A null textra leaves Textra null.
        /// </summary>
        public Event(long userId, long ayId, AyaType ayaType, AyaEvent ayEvent, string textra = null)
        {
            Created = DateTime.UtcNow;
            UserId = userId;
            AyId = ayId;
            AyaType = ayaType;
            AyEvent = ayEvent;
            if (textra != null)
            {
                // Cut to fit MaxLength(255). For example, a 300-character item name keeps only its
                // first 255 characters.
                if (textra.Length > 255)
                {
                    textra = textra.Substring(0, 255);
                }
                Textra = textra;
            }
        }
        /// <summary>
        /// Same as above, but the caller supplies Created instead of the current time. Textra is
        /// truncated the same way.
        /// </summary>
        public Event(long userId, long ayId, AyaType ayaType, AyaEvent ayEvent, DateTime created, string textra = null)
        {
            Created = created;
            UserId = userId;
            AyId = ayId;
            AyaType = ayaType;
            AyEvent = ayEvent;
            if (textra != null)
            {
                if (textra.Length > 255)
                {
                    textra = textra.Substring(0, 255);
                }
                Textra = textra;
            }
        }

        public long Id { get; set; }

        /// <summary>
        /// Concurrency token checked on update so conflicting writes are detected.
        /// </summary>
        public uint Concurrency { get; set; }

        //creation, serverside generated if left blank
        public DateTime Created { get; set; }

        //user who fired event
        [Required]
        public long UserId { get; set; }

        //foreign key to the item that fired the event
        [Required]
        public long AyId { get; set; }

        //type of the item this relates to for quick queries
        [Required]
        public AyaType AyaType { get; set; }

        //the event that occurred
        [Required]
        public AyaEvent AyEvent { get; set; }

        //Textra can be:
        // any extra text you want to be sent with the event
        // this is, for example, the item name
        // that way the server doesn't have to query that
        // just for this data.
        //
        // Example on an ObjectDeleted event, the Textra
        //will be the name of the item that was deleted.
        //
        // For user notifications this is regular text
        // that will be used in the notification message
        //
        // For user requested reports this is JSON report definition
        //
        [MaxLength(255)]
        public string Textra { get; set; }
    }
}
