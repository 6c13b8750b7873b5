/*
 * Builds PostgreSQL query text for a chart of the calling user's own labor quantity, summed per
 * time bucket. The required-criteria checks and the interval whitelist work as in the all-users
 * summary. The user is fixed by the userId argument instead of a criterion. No metadata query is
 * needed, so MetaQuery is left empty.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.DataList;


namespace AyaNova.KPI
{
    //--------------------------------------------------------------------------------------
    internal class WorkOrderItemLaborQuantitySummary : IAyaKPI
    {
        private string _metaQuery;
        private string _dataQuery;
        private string _errorMessage;

        /// <summary>
        /// Guards the date_trunc argument, which goes into the SQL unescaped. Only these names
        /// pass, in any letter case.
        /// </summary>
        private static readonly HashSet<string> ValidIntervals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "microseconds", "milliseconds", "second", "minute", "hour", "day", "week",
            "month", "quarter", "year", "decade", "century", "millennium"
        };


        /// <summary>
        /// Only the two Tech roles may request this summary.
        /// </summary>
        public AuthorizationRoles AllowedRoles { get { return AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech; } }
        public string MetaQuery { get { return _metaQuery; } }
        public string DataQuery { get { return _dataQuery; } }
        public string ErrorMessage { get { return _errorMessage; } }

        /// <summary>
        /// The userId argument is written into the WHERE clause, so each caller sees only the labor
        /// rows recorded under that id.
        /// </summary>
        public void BuildQuery(KPIRequestOptions options, long userId)
        {

            //Check criteria required for this query
            if (!options.Criteria.ContainsKey("timeSpan"))
            {
                _errorMessage = "Missing 'timeSpan' criteria";
                return;
            }
            if (!options.Criteria.ContainsKey("interval"))
            {
                _errorMessage = "Missing 'interval' criteria";
                return;
            }

            // Get the filter criteria from the request
            string timeSpanCriteria = ((string)options.Criteria["timeSpan"]);
            string interval = ((string)options.Criteria["interval"]);
            // An unknown interval sets the error and returns, so neither query is assigned on this
            // call.
            if (!ValidIntervals.Contains(interval))
            {
                _errorMessage = "Invalid 'interval' criteria";
                return;
            }

            // Timestamp hours to client TZ issue
            string datefilter = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorderitemlabor.servicestopdate", UiFieldDataType.DateTime, "no-operator", timeSpanCriteria, options.ClientTimeStamp);


            // Tags
            // WorkOrder, WorkOrderItem
            List<string> wotags = options.Criteria["wotags"].ToObject<List<string>>();
            // Each tag list comes with a flag that is passed to the helper along with the column
            // name.
            bool wotagsany = options.Criteria["wotagsany"].ToObject<bool>();
            List<string> woitemtags = options.Criteria["woitemtags"].ToObject<List<string>>();
            bool woitemtagsany = options.Criteria["woitemtagsany"].ToObject<bool>();

            string wotagfilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", wotags, wotagsany);
            string woitemtagfilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woitemtags, woitemtagsany);


            // The user condition comes first in the WHERE clause, so the date filter is joined to
            // it with an explicit AND. With interval "day", labor of 1.5 and 2 stopped on the same
            // day becomes one row with y 3.5.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                            select SUM(AWORKORDERITEMLABOR.serviceratequantity) y, date_trunc('{interval}',AWORKORDERITEMLABOR.servicestopdate) x
                            FROM AWORKORDER
                            LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
                            LEFT JOIN AWORKORDERITEMLABOR ON AWORKORDERITEM.ID = AWORKORDERITEMLABOR.WORKORDERITEMID
                            WHERE AWORKORDERITEMLABOR.userid = {userId} AND {datefilter} {wotagfilter} {woitemtagfilter}
                            GROUP BY x
                            ORDER BY x ASC
                            ) t";

            // The chart has only one series, for the calling user, so no per-user metadata is
            // fetched.
            _metaQuery = string.Empty;
        }
    }
    //--------------------------------------------------------------------------------------
}
