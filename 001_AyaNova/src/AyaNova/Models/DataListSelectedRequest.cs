using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// A request naming a datalist, its object type and the selected rows. DataListReportRequest
    /// extends it.
    /// </summary>
    public class DataListSelectedRequest : DataListRequestBase
    {

        /// <summary>
        /// Type of object we're dealing with
        /// </summary>
        public AyaType AType { get; set; }


        /// <summary>
        /// Row ids from datalist selected checkboxes
        /// </summary>
        public long[] SelectedRowIds { get; set; }

        /// <summary>
        /// Include parts, labor, expense descendants of workorder - this is only used for Workorder
        /// </summary>
        public bool IncludeWoItemDescendants { get; set; }

        /// <summary>
        /// Handed to the fetcher unchanged by RehydrateIdList.
        /// </summary>
        public bool ReportDesignerSample { get; set; }
    }
}
