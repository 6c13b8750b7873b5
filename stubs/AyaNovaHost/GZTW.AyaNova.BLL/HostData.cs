// Stand-in for the desktop client's database: the business objects and lists of this stand-in read their
// records from a JSON data file the user gives, {"<section>": [ {record}, ... ], "LocalizedText": {key: text}}.
using System.IO;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public static class HostData
    {
        private static JObject _root = new JObject();

        /// <summary>Reads the data file; call before Initialize, as the client opens its database first.</summary>
        public static void Load(string path)
        {
            _root = JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>The records of a section (empty when the file has none).</summary>
        public static JArray Records(string section)
        {
            return _root[section] as JArray ?? new JArray();
        }

        /// <summary>An object section such as "LocalizedText" (empty when the file has none).</summary>
        public static JObject Section(string section)
        {
            return _root[section] as JObject ?? new JObject();
        }
    }
}
