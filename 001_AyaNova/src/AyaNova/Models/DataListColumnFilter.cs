namespace AyaNova.Models
{
    /// <summary>
    /// Single operator and value of a datalist column filter
    /// </summary>
    public class DataListColumnFilter
    {
        /// <summary>
        /// Search operator
        /// </summary>
        public string op { get; set; }

        /// <summary>
        /// Value to search with
        /// </summary>
        public string value { get; set; }
    }
}
