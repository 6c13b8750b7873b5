// Stand-in for the desktop client's attached file (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "Files" records;
// "Content" holds the file's bytes in base64.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class AttachedFile
    {
        public Guid ID { get; set; }
        public Guid RootObjectID { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
        public string Name { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string Content { get; set; }

        public byte[] GetContent()
        {
            return Convert.FromBase64String(Content ?? "");
        }
    }
}
