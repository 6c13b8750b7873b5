namespace AyaNova.Models
{
    /// <summary>
    /// As a record it compares by value. The sortBy and sortDesc arrays, though, compare by
    /// reference, not by their contents.
    /// </summary>
    public record DataListSortRequest
    {
        /// <summary>
        /// The constructor sets the init-only properties, so they cannot change afterwards.
        /// </summary>
        public DataListSortRequest(string ListKey, string[] sortBy, bool[] sortDesc)
        {
            this.ListKey = ListKey;
            this.sortBy = sortBy;
            this.sortDesc = sortDesc;
        }
        /// <summary>
        /// Datalist Key
        /// </summary>
        public string ListKey { get; init; }

        /// <summary>
        /// Field to sort by
        /// </summary>
        public string[] sortBy { get; init; }

        /// <summary>
        /// Descending yes or no
        /// </summary>
        public bool[] sortDesc { get; init; }
    }
}
