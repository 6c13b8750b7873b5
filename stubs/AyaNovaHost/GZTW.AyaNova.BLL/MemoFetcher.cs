// Stand-in for the desktop client's memo reader (GZTW.AyaNova.BLL, can't be had): the data file's "Memos" records
// {"ID", "FromID", "ShortHeader"}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class MemoFetcher
    {
        public Guid ID { get; set; }
        public Guid FromID { get; set; }
        public string ShortHeader { get; set; }

        /// <summary>The memo; the stand-in keeps one language, so the language is not used.</summary>
        public static MemoFetcher GetItem(Guid id, string language)
        {
            JToken r = HostData.Records("Memos").FirstOrDefault(m => (Guid)m["ID"] == id);
            if (r == null)
                throw new ApplicationException("Memo " + id + " not found");
            return r.ToObject<MemoFetcher>();
        }
    }
}
