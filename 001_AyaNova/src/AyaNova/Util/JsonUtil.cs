using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace AyaNova.Util;

/// <summary>
/// Json utilities
/// </summary>
internal static class JsonUtil
{
    /// <summary>
    /// Compacts (removes ws) from a json string (array or object types are inspected, everything else returned as is)
    /// </summary>
    /// <param name="jsonIn"></param>
    /// <returns>the input as is if blank or null</returns>
    public static string CompactJson(this string jsonIn)
    {
        if (string.IsNullOrWhiteSpace(jsonIn))
        {
            return jsonIn;
        }

        #region arrays
        // Only leading brackets are checked, so input with leading whitespace is returned
        // unchanged; malformed JSON that starts with a bracket throws from Parse.
        if (jsonIn.StartsWith("["))
        {
            JArray ja = JArray.Parse(jsonIn);
            string result = JsonConvert.SerializeObject(ja, Formatting.None);
            return result;
        }
        #endregion

        #region objects
        if (jsonIn.StartsWith("{"))
        {
            JObject jo = JObject.Parse(jsonIn);
            string result = JsonConvert.SerializeObject(jo, Formatting.None);
            return result;
        }
        #endregion

        return jsonIn;
    }

    /// <summary>
    /// Contract resolver that leaves the specified property names out of serialization
    /// </summary>
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        private readonly IEnumerable<string>? _excludePropertyNames;
        public ShouldSerializeContractResolver(IEnumerable<string>? excludePropertyNames)
        {
            _excludePropertyNames = excludePropertyNames;
        }
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);

            // Names are compared with the serialized property name, case-sensitively; a null
            // exclusion list throws here when serialization builds the contract.
            properties = properties.Where(p => { return !_excludePropertyNames.Any(p2 => p2 == p.PropertyName); }).ToList();
            return properties;
        }
    }

    /// <summary>
    /// Reads a JSON string of arbitrary CustomFields.
    /// Returns the values of all properties that are not arrays or objects, as strings.
    /// </summary>
    /// <param name="jsonIn"></param>
    /// <returns></returns>
    public static List<string> GetCustomFieldsAsStringArrayForSearchIndexing(string jsonIn)
    {
        List<string> result = new List<string>();
        if (!string.IsNullOrWhiteSpace(jsonIn))
        {
            // The input must be a JSON object; a top-level array or scalar makes Parse throw.
            JObject jsonObj = JObject.Parse(jsonIn);

            foreach (KeyValuePair<string, JToken> pair in jsonObj)
            {
                // Nested arrays and objects are skipped rather than flattened, so only top-level
                // scalar values are indexed.
                if (pair.Value.Type != JTokenType.Array && pair.Value.Type != JTokenType.Object)
                {
                    // Numbers and booleans come back as their string form, and a JSON null becomes
                    // a null entry in the list.
                    result.Add(pair.Value.Value<string>());
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Returns if JToken is null, undefined, an empty array, object or string
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public static bool JTokenIsNullOrEmpty(this JToken token)
    {
        // Whitespace-only strings, zero and false count as non-empty.
        return (token == null) ||
               (token.Type == JTokenType.Array && !token.HasValues)
               ||
               (token.Type == JTokenType.Object && !token.HasValues)
               ||
               (token.Type == JTokenType.String && token.ToString() == String.Empty)
               ||
               (token.Type == JTokenType.Null) ||
               (token.Type == JTokenType.Undefined);
    }

    /// <summary>
    /// Object to a JSON string (Newtonsoft, default settings).
    /// </summary>
    public static string SerializeObject(object o)
    {
        return JsonConvert.SerializeObject(o);
    }

}//eoc
