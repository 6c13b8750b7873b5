using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;
using Newtonsoft.Json;

namespace AyaNova.DataList
{
    //Field attributes that need to be flagged and passed back to client for various reasons
    public class DataListField
    {
        /// <summary>
        /// Short property names keep the per cell JSON small since every row repeats them.
        /// </summary>
        public object v { get;  set; }
        /// <summary>
        /// Null attributes are left out of the JSON entirely, so the client must treat a missing
        /// property as not set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? i { get; set; }//id of item, for linking and other row specific funcs... if exists, may be null or 0
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? rid { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ot { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string clr { get; set; }//color
    }


    public class DataListReturnData
    {
        public object Data { get; }
        public long TotalRecordCount { get; }
        public object Columns { get; }

        //SortBy is set so that the server can tell the client what the sorting options were (or sends default ones if not previously set)
        public Dictionary<string, string> SortBy { get; set; }
        //Filter - used to "wrap" the filter back to the client
        public List<DataListFilterOption> Filter { get; set; }
        //HiddenAffectiveColumns has to be wrapped back as well
        public List<string> HiddenAffectiveColumns { get; set; }

        /// <summary>
        /// Columns is accepted as a JArray but exposed as object so it serializes as raw JSON.
        /// </summary>
        public DataListReturnData(object returnItems, long totalRecordCount, Newtonsoft.Json.Linq.JArray columns, Dictionary<string, string> sortBy, List<DataListFilterOption> filter,List<string> hiddenAffectiveColumns)
        {
            Data = returnItems;
            TotalRecordCount = totalRecordCount;
            Columns = columns;
            SortBy = sortBy;
            Filter = filter;
            HiddenAffectiveColumns = hiddenAffectiveColumns;
        }
    }


}
