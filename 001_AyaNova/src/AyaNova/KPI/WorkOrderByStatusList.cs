/*
 * Builds the SQL for a dashboard list of work orders whose last status equals the requested
 * status. The list is limited to work orders created within the requested time span and can be
 * narrowed by work order and work order item tags. KPIFetcher calls BuildQuery, reads
 * ErrorMessage, and runs DataQuery only when no error was set; the first missing criterion stops
 * the build. Rows come back as JSON objects ordered by work order id, highest first, capped at
 * KPI_LIST_MAX_ITEMS_TO_RETURN.
 */
using System;
using System.Security;
using System.Text.Json;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.DataList;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace AyaNova.KPI
{
    internal class WorkOrderByStatusList : IAyaKPI
    {
        private string _metaQuery;
        private string _dataQuery;
        private string _errorMessage;
        /// <summary>
        /// Unlike the chart KPIs, technicians as well as accounting may request this list.
        /// </summary>
        public AuthorizationRoles AllowedRoles => AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
        public string MetaQuery => _metaQuery;
        public string DataQuery => _dataQuery;
        public string ErrorMessage => _errorMessage;

        /// <summary>
        /// The joins to items and scheduled users repeat a work order once per item or scheduled
        /// user. In PostgreSQL, distinct(AWORKORDER.ID) followed by more columns is DISTINCT over
        /// the whole row, which collapses those repeats.
        /// </summary>
        const string fieldlist = @"distinct(AWORKORDER.ID), AWORKORDER.SERIAL,
                                AWORKORDER.SERVICEDATE,
                                ACUSTOMER.NAME,
                                AWORKORDER.NOTES,
                                AWORKORDER.LASTSTATUSID";

        public void BuildQuery(KPIRequestOptions options, long userId)
        {

            //NOTE:  right now this assumes limit 100 and hard codes that, 
            //tried every way to get it to parameterize to no avail
            //don't currently have a need to pass in a limit as I agree for a Dashboard
            //it would only be confusing,


            //WO STATUS
            if (!options.Criteria.ContainsKey("wostatus"))
            {
                _errorMessage = "Missing 'wostatus' criteria";
                return;
            }
            // The key must exist but may hold JSON null: {"wostatus": 3} yields "AND LASTSTATUSID
            // = 3", while {"wostatus": null} selects work orders that have never had a status.
            int? wostatus = (int?)options.Criteria["wostatus"];
            string wostatus_criteria = String.Empty;

            if (wostatus != null)
            {
                wostatus_criteria  = $"AND LASTSTATUSID = {wostatus}";
            }
            else//null check here
            {
                // SQL "= null" never matches, so the null case needs IS NULL.
                wostatus_criteria = "AND LASTSTATUSID is null";
            }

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
            //BUILD DATE FILTER QUERY FOR KPI
            //build the filter
            var woCreatedDateSpan_criteria = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorder.createddate", Biz.UiFieldDataType.DateTime, "no-operator", timeSpan, options.ClientTimeStamp);



            // Requests for this KPI must also carry wotags, wotagsany, woitemtags and
            // woitemtagsany. Each list and its any flag become a WHERE fragment from
            // TagFilterToSqlCriteriaHelper, and the item fragment filters on the joined
            // AWORKORDERITEM rows.
            System.Collections.Generic.List<String> wotags = options.Criteria["wotags"].ToObject<System.Collections.Generic.List<String>>();
            bool wotagsany = options.Criteria["wotagsany"].ToObject<bool>();
            System.Collections.Generic.List<String> woitemtags = options.Criteria["woitemtags"].ToObject<System.Collections.Generic.List<String>>();
            bool woitemtagsany = options.Criteria["woitemtagsany"].ToObject<bool>();

            //replace column names with query safe column names to select on
            var wotags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", wotags, wotagsany);
            var woitemtags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woitemtags, woitemtagsany);



            // The date criterion opens the WHERE clause, and the status fragment begins with AND
            // so it can follow directly. The LIMIT applies outside the subquery ordered by id
            // descending, so the rows kept are those with the highest work order ids.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                           SELECT {fieldlist}
                                FROM AWORKORDER
                                LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
								LEFT JOIN AWORKORDERITEMSCHEDULEDUSER ON AWORKORDERITEM.ID = AWORKORDERITEMSCHEDULEDUSER.WORKORDERITEMID
                                LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID)
                                LEFT JOIN ACUSTOMER ON (AWORKORDER.CUSTOMERID = ACUSTOMER.ID)
                                WHERE {woCreatedDateSpan_criteria} {wostatus_criteria} {wotags_criteria} {woitemtags_criteria}                                
                                ORDER BY AWORKORDER.ID DESC
                                ) t LIMIT {KPIFetcher.KPI_LIST_MAX_ITEMS_TO_RETURN}";
            // An empty meta query tells KPIFetcher to skip its second query.
            _metaQuery = string.Empty;


        }


    }
}
