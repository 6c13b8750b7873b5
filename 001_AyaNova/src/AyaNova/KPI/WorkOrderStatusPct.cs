/*
 * Builds a chart query giving, for each time bucket of the created date, each last status's share
 * of that bucket's work orders as a percentage. BuildQuery checks the timeSpan and interval
 * criteria first and stops with ErrorMessage set if either is missing or the interval is not an
 * allowed name. Otherwise it turns timeSpan into a date condition, adds a work order tag filter
 * and stores DataQuery. MetaQuery lists each work order status id, name and color, which the Z
 * values refer to.
 */
using System;
using System.Collections.Generic;
using AyaNova.DataList;
using Newtonsoft.Json;
namespace AyaNova.KPI
{
    //Timespan delta chart of workorders
    internal class WorkOrderStatusPct : IAyaKPI
    {
        /// <summary>
        /// Interval names accepted for DATE_TRUNC; only a listed name reaches the quoted argument
        /// in the query, and case is ignored, so Week passes.
        /// </summary>
        private static readonly HashSet<string> AllowedIntervals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "microseconds", "milliseconds", "second", "minute", "hour", "day", "week", "month", "quarter", "year", "decade", "century", "millennium"
        };

        private string _metaQuery;

        public AyaNova.Biz.AuthorizationRoles AllowedRoles { get { return AyaNova.Biz.AuthorizationRoles.BizAdminRestricted | AyaNova.Biz.AuthorizationRoles.BizAdmin | AyaNova.Biz.AuthorizationRoles.ServiceRestricted | AyaNova.Biz.AuthorizationRoles.Service | AyaNova.Biz.AuthorizationRoles.Accounting; } }


        //Meta query means something to client like drop-down list data, fill in below 
        public string MetaQuery
        {
            get
            {
                return _metaQuery;
            }
        }



        private string _dataQuery;
        public string DataQuery
        {
            get
            {
                return _dataQuery;
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }

        public void BuildQuery(KPIRequestOptions options, long userId)
        {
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

            //create datafilter to time span culture-invariant control string
            string timeCriteria = (string)options.Criteria["timeSpan"];
            string intervalCriteria = (string)options.Criteria["interval"];
            // A null or unlisted interval ends the build here with ErrorMessage set.
            if (intervalCriteria == null || !AllowedIntervals.Contains(intervalCriteria))
            {
                _errorMessage = "Invalid 'interval' criteria";
                return;
            }

            // DateTime condition on the created date built from timeSpan and the client time
            // stamp; it sits directly after WHERE in the inner query, so it is the first
            // condition.
            string andDateCreatedFilter = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorder.createddate", AyaNova.Biz.UiFieldDataType.DateTime, "no-operator", timeCriteria, options.ClientTimeStamp);
            
            // Read without a presence check, so both keys must be supplied.
            List<string> workorderTags = options.Criteria["wotags"].ToObject<List<string>>();
            bool workorderTagsFilterAny = options.Criteria["wotagsany"].ToObject<bool>();

            string andWoTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", workorderTags, workorderTagsFilterAny);


            // The inner query counts work orders per last status and bucket; the outer one turns
            // each count into its share of the bucket total, rounded to two places, so a bucket
            // with counts 3 and 1 gives Y 75.00 and 25.00. COUNT yields bigint and SUM of it
            // yields numeric, so the division is not cut to an integer. Rows come ordered by
            // bucket, largest share first.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                                WITH SUBQ AS
					                (SELECT COUNT(AWORKORDER.ID) WOCOUNT, DATE_TRUNC('{intervalCriteria}', AWORKORDER.CREATEDDATE) X,
					                AWORKORDER.LASTSTATUSID Z
					                FROM AWORKORDER
					                LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID)
					                WHERE {andDateCreatedFilter} {andWoTagsFilter} 
					                GROUP BY Z, X)
				                SELECT X,Z,
				                ROUND(WOCOUNT / SUM(WOCOUNT) OVER (PARTITION BY X) * 100,2) AS Y
				                FROM SUBQ
				                ORDER BY X ASC, y desc
                            ) t";

            // Status names and colors, ordered by name.
            _metaQuery = @"SELECT row_to_json(t) as res from (select id, name, color from aworkorderstatus order by name asc) t";
        }

    }//eoc



}//eons
