// Stand-in for the desktop client's wiki page (GZTW.AyaNova.BLL, can't be had): the data file's "WikiPages" records
// {"ID" (the id of the record the page belongs to), "Content" (HTML)}.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WikiPage
    {
        public string GetContentAsString { get; private set; }

        public static bool HasWiki(Guid objectId)
        {
            return HostData.Records("WikiPages").Any(r => (Guid?)r["ID"] == objectId);
        }

        public static WikiPage GetItem(TypeAndID tid)
        {
            JToken r = HostData.Records("WikiPages").FirstOrDefault(p => (Guid?)p["ID"] == tid.ID);
            return new WikiPage { GetContentAsString = r == null ? "" : (string)r["Content"] ?? "" };
        }
    }
}
