using AyaNova.Biz;
using AyaNova.DataList;
using Newtonsoft.Json.Linq;

namespace AyaNova.Models
{
    /// <summary>
    /// Processing options for a datalist report
    /// </summary>
    public class DataListReportProcessingOptions : DataListSelectedProcessingOptions
    {
        /// <summary>
        /// The base constructor does all the copying. ReportId and ClientMeta are not taken from
        /// the request here, so the caller must set them.
        /// </summary>
        internal DataListReportProcessingOptions(DataListSelectedRequest request, IDataListProcessing dataList, DataListColumnView savedView, DataListSavedFilter savedFilter, long userId, AuthorizationRoles userRoles)
            : base(request, dataList, savedView, savedFilter, userId, userRoles)
        {
        }

        /// <summary>
        /// Saved report to generate
        /// </summary>
        public long ReportId { get; set; }

        /// <summary>
        /// Data to pass to the template builder
        /// </summary>
        public JToken ClientMeta { get; set; }
    }
}
