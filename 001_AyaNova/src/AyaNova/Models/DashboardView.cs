using System.ComponentModel.DataAnnotations;

namespace AyaNova.Models
{
    /// <summary>
    /// Saved dashboard
    /// 
    /// View is a JSON object in below format
    /// 
    /// {
    ///  "cols":byte, //default or set by user (2,3,4) is the # of columns the user has set to view this dashboard with.  This should be saved but might not be
    ///  "layouts":[], //a copy of the _layouts[my cols]  that's edited as changes are made and inserted so that the layout is saved
    ///  "grid":[], // Grid item is the widget structure etc, what changes when they move/edit instances on the dash
    ///  "widgets":[]// Placed widgets are instances of available widgets that really represent the content of the dashboard.  Different instances, moves or edits etc modifies this list
    ///  "widgetlist":["key","key2"]// Contains a list of keys to widgets, this one is useful for easily checking which widgets are on the dash without having to crawl the actual widgets list of objects.
    /// }
    /// </summary>
    public class DashboardView
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Concurrency token
        /// </summary>
        public uint Concurrency { get; set; }

        /// <summary>
        /// User belonging to the view
        /// </summary>
        [Required]
        public long UserId { get; set; }

        /// <summary>
        /// JSON object containing the view of a dashboard null is valid when there is no dashboard view yet saved but the user is requesting it
        /// </summary>
        [Required]
        public string View { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DashboardView()
        {
            // View is [Required], so a new dashboard stores an empty JSON array instead of null.
            // Readers must accept this empty array as well as the object layout described above.
            View = "[]";
        }

    }
}
