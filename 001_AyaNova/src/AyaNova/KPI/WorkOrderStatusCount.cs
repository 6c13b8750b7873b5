/*
 * Builds a chart query counting work orders by last status for each time bucket of their created
 * date. BuildQuery checks the timeSpan and interval criteria first and stops with ErrorMessage
 * set, building no query, if either is missing or the interval is not an allowed name. Otherwise
 * it turns timeSpan into a date condition, adds a work order tag filter and stores DataQuery.
 * MetaQuery lists each work order status id, name and color, which the Z values of the data rows
 * refer to.
 */
using System;
using System.Collections.Generic;
using AyaNova.DataList;
using Newtonsoft.Json;
namespace AyaNova.KPI
{
    //Timespan delta chart of workorders
    internal class WorkOrderStatusCount : IAyaKPI
    {
        /// <summary>
        /// Interval names accepted for DATE_TRUNC. Only a name in this set is written into the
        /// quoted DATE_TRUNC argument; the comparison ignores case, so Month passes and fortnight
        /// fails.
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
            // A null or unlisted interval stops here with ErrorMessage set and DataQuery left as
            // it was.
            if (intervalCriteria == null || !AllowedIntervals.Contains(intervalCriteria))
            {
                _errorMessage = "Invalid 'interval' criteria";
                return;
            }

            // Builds a DateTime condition on the created date from the timeSpan value, passing the
            // client time stamp along; it is placed directly after WHERE, so it forms the first
            // condition of the query.
            string andDateCreatedFilter = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorder.createddate", AyaNova.Biz.UiFieldDataType.DateTime, "no-operator", timeCriteria, options.ClientTimeStamp);


            // Read without a presence check, so wotags and wotagsany must be supplied.
            List<string> workorderTags = options.Criteria["wotags"].ToObject<List<string>>();
            bool workorderTagsFilterAny = options.Criteria["wotagsany"].ToObject<bool>();


            // The query that follows yields one row per status and bucket: Y is the count, X the
            // truncated created date, Z the last status id. Work orders with no last status are
            // kept by the left join and grouped together under a null Z. With interval month, two
            // orders created in the same May with status 2 give one row with Y 2.
            string andWoTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", workorderTags, workorderTagsFilterAny);


            //don't filter on LASTSTATUSID as it could be null so just ignore those counts
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                                SELECT COUNT(AWORKORDER.ID) Y,DATE_TRUNC('{intervalCriteria}',	AWORKORDER.createddate) X,	aworkorder.laststatusid Z
                                FROM AWORKORDER
                                LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID) WHERE {andDateCreatedFilter} {andWoTagsFilter}
                                GROUP BY Z, X
                                ORDER BY X ASC                        
                            ) t";

            // Status names and colors, ordered by name.
            _metaQuery = @"SELECT row_to_json(t) as res from (select id, name, color from aworkorderstatus order by name asc) t";
        }

    }//eoc



}//eons
