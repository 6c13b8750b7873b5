/*
 * Builds PostgreSQL query text for a chart of labor quantity summed per time bucket and per user,
 * plus a second query listing users with their name and display color. BuildQuery first checks the
 * timeSpan and interval criteria. If a check fails it sets ErrorMessage and returns before either
 * query is assigned. Otherwise it collects a date filter, an optional user restriction and three
 * tag filters into one WHERE clause. Callers read DataQuery, MetaQuery and ErrorMessage after
 * BuildQuery has run.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.DataList;

namespace AyaNova.KPI
{
    //--------------------------------------------------------------------------------------
    internal class WorkOrderItemLaborQuantityEveryoneSummary : IAyaKPI
    {
        private string _metaQuery;
        private string _dataQuery;
        private string _errorMessage;

        /// <summary>
        /// The interval value is put straight into the date_trunc call in the SQL text, so only
        /// these names can reach the query. The comparer ignores case, so "Month" passes as well as
        /// "month".
        /// </summary>
        private static readonly HashSet<string> ValidIntervals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "microseconds", "milliseconds", "second", "minute", "hour", "day", "week",
            "month", "quarter", "year", "decade", "century", "millennium"
        };


        public AuthorizationRoles AllowedRoles { get { return AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Accounting; } }
        public string MetaQuery { get { return _metaQuery; } }
        public string DataQuery { get { return _dataQuery; } }
        public string ErrorMessage { get { return _errorMessage; } }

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


            // When the userid criterion holds a number, the rows are limited to that user's labor.
            // When it is null, userrestrict stays empty and every user's labor is summed.
            int? userId2 = (int?)options.Criteria["userid"];
            string userrestrict = string.Empty;
            if (userId2.HasValue)
            {
                userrestrict = $"AND aworkorderitemlabor.userid = {userId2.ToString()}";
            }


            // Get the filter criteria from the request
            string timeSpanCriteria = ((string)options.Criteria["timeSpan"]);
            string interval = ((string)options.Criteria["interval"]);
            // An interval outside the list ends the build here with an error, and no SQL is
            // produced for this request.
            if (!ValidIntervals.Contains(interval))
            {
                _errorMessage = "Invalid 'interval' criteria";
                return;
            }

            // Timestamp hours to client TZ issue
            string datefilter = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorderitemlabor.servicestopdate", UiFieldDataType.DateTime, "no-operator", timeSpanCriteria, options.ClientTimeStamp);


            // Tags
            // WorkOrder, WorkOrderItem, User
            List<string> techtags = options.Criteria["techtags"].ToObject<List<string>>();
            bool techtagsany = options.Criteria["techtagsany"].ToObject<bool>();
            List<string> wotags = options.Criteria["wotags"].ToObject<List<string>>();
            bool wotagsany = options.Criteria["wotagsany"].ToObject<bool>();
            List<string> woitemtags = options.Criteria["woitemtags"].ToObject<List<string>>();
            bool woitemtagsany = options.Criteria["woitemtagsany"].ToObject<bool>();

            // Each tag fragment follows the previous conditions in the WHERE clause with no AND
            // written between them here, unlike userrestrict, which carries its own leading AND.
            string techtagfilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("auser.tags", techtags, techtagsany);
            string wotagfilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", wotags, wotagsany);
            string woitemtagfilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woitemtags, woitemtagsany);

            // Rows are grouped by user and then by truncated stop date, and each group becomes one
            // JSON object with y as the summed quantity, x as the bucket start and z as the user
            // id. For example, with interval "week", a 2 and a 3 entered by user 5 on two days of
            // the same week become one row with y 5 and z 5.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                          SELECT SUM(AWORKORDERITEMLABOR.SERVICERATEQUANTITY) Y,DATE_TRUNC('{interval}',	AWORKORDERITEMLABOR.SERVICESTOPDATE) X,	AUSER.ID Z
FROM AWORKORDER
LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
LEFT JOIN AWORKORDERITEMLABOR ON AWORKORDERITEM.ID = AWORKORDERITEMLABOR.WORKORDERITEMID
LEFT JOIN AUSER ON AWORKORDERITEMLABOR.USERID = AUSER.ID
WHERE {datefilter} {userrestrict} {techtagfilter} {wotagfilter} {woitemtagfilter}
GROUP BY Z, X
ORDER BY X ASC
                            ) t";

            // Lists users whose usertype is 1 or 5, ordered by name. The outer join keeps users
            // that have no options row, and their uicolor comes back null.
            _metaQuery = $@"SELECT row_to_json(t) as res from (
                                select auser.id as userid, name, uicolor from auser
left outer join auseroptions on auser.id=auseroptions.userid
where auser.usertype=1 or auser.usertype=5
order by name
                            ) t";
        }
    }
    //--------------------------------------------------------------------------------------


}
