// Stand-in for the desktop client's client note (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "ClientNotes" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class ClientNote
    {
        public Guid ID { get; set; }
        public Guid ClientID { get; set; }
        public Guid ClientNoteTypeID { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
        public string Notes { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
    }
}
