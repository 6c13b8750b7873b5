using Newtonsoft.Json.Linq;

namespace AyaNova.Models
{
    /// <summary>
    /// Report to generate, DataList is determined from the report
    /// </summary>
    public class DataListReportRequest : DataListSelectedRequest
    {
        /// <summary>
        /// Saved PDF report to generate
        /// </summary>
        public long ReportId { get; set; }


        /// <summary>
        /// Data to pass to the template builder
        /// Until this can be made properly extensible and secure
        /// I just can't trust user created reports with this level of flexibility and power
        /// So anything app interest may be passed here, for example assetkiosk will pass barcodescale etc.
        /// </summary>
        public JToken ClientMeta { get; set; }
    }
}
