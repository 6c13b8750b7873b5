using System;
using System.ComponentModel.DataAnnotations;

using AyaNova.Biz;
#nullable disable

namespace AyaNova.Models
{
    public class FileAttachment
    {
        /// <summary>
        /// Exists starts true, so a new attachment counts as present until marked otherwise.
        /// </summary>
        public FileAttachment()
        {
            Exists = true;
        }

        /// <summary>
        /// Each attachment row points to its owner through AttachToObjectId together with
        /// AttachToAType. Neither field alone identifies the owner.
        /// </summary>
        public long Id { get; set; }

        public uint Concurrency { get; set; }

        //the raw object ID that this attachment is attached to, even if it's a top down thing
        //the front end will udnerstand this along with the aType to do proper user work
        [Required]
        public long AttachToObjectId { get; set; }

        //the actual AyaType of the holding container
        [Required]
        public AyaType AttachToAType { get; set; }

        //the random filename that the server will use
        //this proved to be the most secure and flexible implementation, otherwise uploading foo.jpg a thousand times will cause lots of problems if we are literal with file names
        //if left blank the server will make a random GUID file name
        [Required]
        public string StoredFileName { get; set; }

        //what was the uploaded filename that the user is looking for when they download
        [Required]
        public string DisplayFileName { get; set; }

        //file content type
        [Required]
        public string ContentType { get; set; }

        //the actual date of the file, not when it was uploaded to AyaNova - for reports and importable files
        [Required]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Notes is the only descriptive field without [Required], so it may be null.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Records who attached the file, separately from the object it is attached to.
        /// </summary>
        [Required]
        public long AttachedByUserId { get; set; }

        //Does the file exist? (deletened by user externally, etc)
        [Required]
        public bool Exists { get; set; }

        [Required]
        public long Size { get; set; }
    }
}
