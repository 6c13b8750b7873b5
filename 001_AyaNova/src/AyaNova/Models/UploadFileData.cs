/*
 * An uploaded file's name, and its lastModified value as a long number.
 */
namespace AyaNova.Models
{
    public class UploadFileData
    {
        public string name { get; set; } = null!;
        public long lastModified { get; set; }
    }
}
