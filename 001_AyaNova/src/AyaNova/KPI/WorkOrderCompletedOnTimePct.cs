/*
 * Builds a chart query for work orders already past their complete-by date. For each DATE_TRUNC
 * period of creation date, it splits them into on-time and not-on-time groups and gives each
 * group's percentage of that period. BuildQuery validates timeSpan and interval, turns the time
 * span and work order tags into WHERE fragments, and leaves MetaQuery empty so KPIFetcher runs
 * only the data query.
 */
using System;
using System.Security;
using System.Text.Json;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.DataList;
using AyaNova.Api.ControllerHelpers;
using System.Collections.Generic;

namespace AyaNova.KPI
{
    internal class WorkOrderCompletedOnTimePct : IAyaKPI
    {
        private string _metaQuery;
        private string _dataQuery;
        private string _errorMessage;
        /// <summary>
        /// Technician roles are not included, so tech users receive the NOT AUTHORIZED message from
        /// KPIFetcher.
        /// </summary>
        public AuthorizationRoles AllowedRoles => AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Accounting;
        public string MetaQuery => _metaQuery;
        public string DataQuery => _dataQuery;
        public string ErrorMessage => _errorMessage;

        public void BuildQuery(KPIRequestOptions options, long userId)
        {

            //DATES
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
            string timeSpan = (string)options.Criteria["timeSpan"];
            string interval = (string)options.Criteria["interval"];
            // The interval is written inside quotes in DATE_TRUNC, so only names from
            // KPIFetcher.ValidIntervals get this far.
            if (!KPIFetcher.IsValidInterval(interval))
            {
                _errorMessage = "Invalid 'interval' criteria";
                return;
            }
            //BUILD DATE FILTER QUERY FOR KPI
            //build the filter
            var woCreatedDateSpan_criteria = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorder.createddate", UiFieldDataType.DateTime, "no-operator", timeSpan, options.ClientTimeStamp);

            System.Collections.Generic.List<string> wotags = options.Criteria["wotags"].ToObject<System.Collections.Generic.List<String>>();
            bool wotagsany = options.Criteria["wotagsany"].ToObject<bool>();

            //replace column names with query safe column names to select on
            var wotags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", wotags, wotagsany);


            // Z is true when the work order has a last status whose COMPLETED flag is set and
            // whose newest aworkorderstate row, picked by the LATERAL subquery, was created before
            // the complete-by date. No status gives false, and a status without state rows can
            // leave Z null, which forms its own group. Y divides each group's count by the period
            // total. Sum of a bigint count is numeric in PostgreSQL, so 3 on-time and 1 late give
            // 75.00 and 25.00 rather than zero.
            _dataQuery = $@"SELECT row_to_json(t) as res from (
                                with subq as (
                                        SELECT  COUNT(AWORKORDER.ID) wocount, 
                                        DATE_TRUNC('{interval}',AWORKORDER.createddate) x,
                                        (aworkorder.laststatusid is not null AND AWORKORDERSTATUS.COMPLETED = TRUE AND laststate.created < aworkorder.completebydate) Z
                                        FROM AWORKORDER
                                        LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID)
                                        LEFT JOIN LATERAL (SELECT created 
                                            FROM aworkorderstate		
                                            WHERE aworkorderstate.workorderid = aworkorder.id
                                            ORDER BY aworkorderstate.created DESC
                                            LIMIT 1) AS laststate ON TRUE
                                        where AWORKORDER.COMPLETEBYDATE < NOW() AND  {woCreatedDateSpan_criteria} {wotags_criteria}
                                        GROUP BY x,z
                                )
                                select X,Z,
                                ROUND(wocount / sum(wocount) over (partition by X) * 100,2) as Y
                                from subq
                                order by x ASC                      
                            ) t";
            // An empty meta query tells KPIFetcher to skip its second query.
            _metaQuery = string.Empty;


        }


    }
}
