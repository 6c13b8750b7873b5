// Stand-in for the desktop client's localized text table (GZTW.AyaNova.BLL, can't be had): texts come from the
// data file's "LocalizedText" object instead of the database; Load(locale) reads the "LT" object of that locale's
// record in "Locales" {"Locale", "LT": {key: text}}.
using System.Collections.Generic;
using System.Linq;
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

        public static LocalizedTextTable Load(string locale)
        {
            JToken r = HostData.Records("Locales").FirstOrDefault(l => (string)l["Locale"] == locale);
            return new LocalizedTextTable(r == null ? new JObject() : (r["LT"] as JObject ?? new JObject()));
        }

        /// <summary>Every key and its text.</summary>
        public IDictionary<string, string> LT
        {
            get { return _texts.ToObject<Dictionary<string, string>>(); }
        }

        /// <summary>The text for a key, or "" when the table has none.</summary>
        public string GetLocalizedText(string key)
        {
            return (string)_texts[key ?? ""] ?? "";
        }
    }
}
