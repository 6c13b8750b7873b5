using System;
using System.Collections.Generic;

namespace AyaNova.Models
{
    /// <summary>
    /// Options used when fetching datalist results
    /// </summary>
    public class DataListProcessingBase
    {
        /// <summary>
        /// Datalist Key
        /// </summary>
        public string DataListKey { get; set; }

        /// <summary>
        /// Column keys to sort by and their direction
        /// </summary>
        public Dictionary<string, string> SortBy { get; set; }

        /// <summary>
        /// Filter options to apply
        /// </summary>
        public List<DataListFilterOption> Filter { get; set; }

        /// <summary>
        /// Optional client criteria for processing the datalist
        /// </summary>
        public string ClientCriteria { get; set; }

        /// <summary>
        /// Timestamp of request from client
        /// </summary>
        public DateTimeOffset ClientTimeStamp { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataListProcessingBase()
        {
            // Both start empty, never null. Subclasses rely on this:
            // DataListSelectedProcessingOptions appends internal criteria to Filter even when no
            // saved filter is loaded.
            SortBy = new Dictionary<string, string>();
            Filter = new List<DataListFilterOption>();
        }
    }
}
