using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.Models
{

    /// <summary>
    /// AType names the kind of object the rows in Data become. Both mode flags default to false.
    /// </summary>
    public class AyImportData
    {
        public AyaType AType { get; set; }
        public JArray Data { get; set; } = default!;
        //Doimport passed in from client as they can import in SETUP, CHECK
        //or UPDATE mode, controls whether the obj is imported/updated or just setup
        public bool DoImport { get; set; } = false;
        //whether to update == overwrite the obj if found or throw an override error
        public bool DoUpdate { get; set; } = false;
        //when true the rows' references are local ids of the sender, mapped to server ids
        //through the tables in Streamer, e.g. {"part":{"12":345},"partwarehouse":{"1":1}}
        public bool ApplyLocalIdRefLookup { get; set; } = false;
        public JObject Streamer { get; set; }
        //the rows to import
        [Newtonsoft.Json.JsonIgnore]
        public JArray List => Data;

    }
}
