using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AyaNova.Util
{
    /// <summary>
    /// Sender's local id to server id, for one kind of record.
    /// </summary>
    internal class LocalIdMap : Dictionary<long, long> { }

    /// <summary>
    /// Local id lookups for an import whose rows refer to other records by the sender's own ids.
    /// </summary>
    internal static class ImportLookupHelper
    {
        /// <summary>
        /// The lookup table named tableName in the import's Streamer ({"localId": serverId, ...});
        /// empty when the sender gave none.
        /// </summary>
        internal static Task<LocalIdMap> LocalIdLookup(JObject streamer, string tableName)
        {
            var ret = new LocalIdMap();
            if (streamer?[tableName] is JObject table)
                foreach (var p in table.Properties())
                    ret[long.Parse(p.Name)] = p.Value.Value<long>();
            return Task.FromResult(ret);
        }
    }

    internal static class ImportDumpExtension
    {
        //an object as JSON, for an import error line
        internal static string Dump(this object o)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(o);
        }
    }
}
