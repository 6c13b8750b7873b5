using System.Collections.Generic;

namespace AyaNova.Util
{
    //CACHE w/common methods
    internal class ObjectCache
    {

        //dictionary cache for status and other objects
        private Dictionary<string, object> _cache = new Dictionary<string, object>();
        internal void Clear()
        {
            _cache.Clear();
        }

        //key is it's type
        internal void Add(object value, string key, long? id = 0)
        {
            // Key and id are joined with no separator, so key "A1" with id 2 and key "A" with id
            // 12 both become "A12" and overwrite each other.
            _cache[$"{key}{id}"] = value;
        }
        /// <summary>
        /// A missing key and a stored null value both return null; use Has to tell them apart.
        /// </summary>
        internal object Get(string key, long? id = 0)
        {
            object ret = null;
            if (_cache.TryGetValue($"{key}{id}", out ret))
                return ret;
            return null;
        }

        //interal has since it's a string key with poss an index - need a has method
        internal bool Has(string key, long? id = 0)
        {
            // A null id formats as empty, so Has("X", null) checks "X" while the default id 0
            // checks "X0".
            return _cache.ContainsKey($"{key}{id}");
        }

        //whole objects under a plain string key
        internal void AddCacheItem(string key, object value)
        {
            _cache[key] = value;
        }

        /// <summary>
        /// The object stored under the key, or default when missing or of another type.
        /// </summary>
        internal T GetCacheItem<T>(string key)
        {
            return _cache.TryGetValue(key, out object o) && o is T t ? t : default;
        }
    }

}//eons
