/*
 * Describes a received upload: the path where it was first stored, its original name, its MIME
 * type and its modified time.
 */
using System;
namespace AyaNova.Models
{
    public class UploadedFileInfo
    {
        public string InitialUploadedPathName { get; set; } = null!;
        public string OriginalFileName { get; set; } = null!;
        public string MimeType { get; set; } = null!;
        public DateTime LastModified { get; set; }
    }
}
