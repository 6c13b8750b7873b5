// Stand-in for the desktop client's database: the business objects and lists of this stand-in read their
// records from a JSON data file the user gives, {"<section>": [ {record}, ... ], "LocalizedText": {key: text}}.
using System.IO;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public static class HostData
    {
        private static JObject _root = new JObject();
        private static string _path;

        /// <summary>Reads the data file; call before Initialize, as the client opens its database first.</summary>
        public static void Load(string path)
        {
            _root = JObject.Parse(File.ReadAllText(path));
            _path = path;
        }

        /// <summary>The records of a section (empty when the file has none).</summary>
        public static JArray Records(string section)
        {
            return _root[section] as JArray ?? new JArray();
        }

        /// <summary>The records of a section to change (created when the file has none); Save writes them.</summary>
        public static JArray Table(string section)
        {
            if (!(_root[section] is JArray))
                _root[section] = new JArray();
            return (JArray)_root[section];
        }

        /// <summary>Writes the data back to the data file, as the client writes its database.</summary>
        public static void Save()
        {
            if (_path != null)
                File.WriteAllText(_path, _root.ToString());
        }

        /// <summary>An object section such as "LocalizedText" (empty when the file has none).</summary>
        public static JObject Section(string section)
        {
            return _root[section] as JObject ?? new JObject();
        }
    }
}
