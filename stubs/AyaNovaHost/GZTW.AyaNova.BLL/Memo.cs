// Stand-in for the desktop client's memo object (GZTW.AyaNova.BLL, can't be had): the data file's "Memos" records
// {"ID", "FromID", "ToID", "Subject", "Message", "Created", "Modified", "Viewed", "Replied"}.
using System;

namespace GZTW.AyaNova.BLL
{
    public class Memo
    {
        public Guid ID { get; set; }
        public Guid FromID { get; set; }
        public Guid ToID { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public bool Viewed { get; set; }
        public bool Replied { get; set; }

        /// <summary>A memo read by a plug-in (its id given), as the client lets plug-ins read memos.</summary>
        public static Memo GetItem(Guid id, Guid pluginId)
        {
            return HostRecords.Get<Memo>("Memos", id);
        }
    }
}
