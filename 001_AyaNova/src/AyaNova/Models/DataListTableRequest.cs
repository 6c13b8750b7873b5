namespace AyaNova.Models
{
    //no view key as these are all hardcoded lists used buy the WUI...
    public sealed class DataListTableRequest : DataListRequestBase
    {
        /// <summary>
        /// Both are nullable, so a request may leave paging unspecified.
        /// </summary>
        public int? Offset { get; set; }
        public int? Limit { get; set; }
    }
}
