// Stand-in for the desktop client's localized text table (GZTW.AyaNova.BLL, can't be had): texts come from the
// data file's "LocalizedText" object instead of the database.
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class LocalizedTextTable
    {
        private readonly JObject _texts;

        private LocalizedTextTable(JObject texts)
        {
            _texts = texts;
        }

        public static LocalizedTextTable Load()
        {
            return new LocalizedTextTable(HostData.Section("LocalizedText"));
        }

        /// <summary>The text for a key, or "" when the table has none.</summary>
        public string GetLocalizedText(string key)
        {
            return (string)_texts[key ?? ""] ?? "";
        }
    }
}
