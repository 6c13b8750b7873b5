// Stand-in for the desktop client's client note type (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "ClientNoteTypes" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class ClientNoteType
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
