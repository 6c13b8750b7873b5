using System.Collections.Generic;
using System.Globalization;

namespace AyaNova.Util
{
    /// <summary>
    /// Per-run cache of display ("Viz") text keyed by a name and an id, so a report or list run
    /// fetches each related name once. Also holds whole objects under a string key.
    /// </summary>
    internal class VizCache
    {
        private Dictionary<string, string> _cache = new Dictionary<string, string>();
        private Dictionary<string, object> _items = new Dictionary<string, object>();

        internal void Clear()
        {
            _cache.Clear();
            _items.Clear();
        }

        internal void Add(string value, string key, long? id = 0)
        {
            _cache[$"{key}{id}"] = value;
        }

        /// <summary>
        /// Null when missing or stored as null; use Has to tell them apart.
        /// </summary>
        internal string Get(string key, long? id = 0)
        {
            return _cache.TryGetValue($"{key}{id}", out string ret) ? ret : null;
        }

        internal bool Has(string key, long? id = 0)
        {
            return _cache.ContainsKey($"{key}{id}");
        }

        /// <summary>
        /// A value stored as text read back as a decimal; null when missing, empty or not a number.
        /// </summary>
        internal decimal? GetAsDecimal(string key, long? id = 0)
        {
            var s = Get(key, id);
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal d)) return d;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return null;
        }

        internal void AddCacheItem(string key, object value)
        {
            _items[key] = value;
        }

        /// <summary>
        /// The object stored under the key, or default when missing or of another type.
        /// </summary>
        internal T GetCacheItem<T>(string key)
        {
            return _items.TryGetValue(key, out object o) && o is T t ? t : default;
        }
    }
}
