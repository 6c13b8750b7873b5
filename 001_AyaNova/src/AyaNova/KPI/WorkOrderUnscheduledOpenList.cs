/*
 * Builds the SQL for open work orders that have an item with no scheduled user, optionally
 * narrowed to one last status and by work order and item tags. BuildQuery requires the wostatus
 * key and sets ErrorMessage, building nothing, when it is absent. It then assembles DataQuery from
 * the status clause and two tag fragments and sets MetaQuery to an empty string.
 */
using System.Collections.Generic;
using AyaNova.DataList;
using Newtonsoft.Json;

namespace AyaNova.KPI
{
    //return all work orders with no scheduled user & set status , date, name, serial, notes
    internal class WorkOrderUnscheduledOpenList : IAyaKPI
    {
        private string _metaQuery;

        /// <summary>
        /// Open to the admin, service and accounting roles and to both tech roles.
        /// </summary>
        public AyaNova.Biz.AuthorizationRoles AllowedRoles { get { return AyaNova.Biz.AuthorizationRoles.BizAdminRestricted | AyaNova.Biz.AuthorizationRoles.BizAdmin | AyaNova.Biz.AuthorizationRoles.ServiceRestricted | AyaNova.Biz.AuthorizationRoles.Service | AyaNova.Biz.AuthorizationRoles.Accounting | AyaNova.Biz.AuthorizationRoles.TechRestricted | AyaNova.Biz.AuthorizationRoles.Tech; } }


        //Meta query means something to client like drop-down list data, no metaquery in this KPI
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
            // The key must exist, but its value may be JSON null, which means no status filter.
            if (!options.Criteria.ContainsKey("wostatus"))
            {
                _errorMessage = "Missing 'wostatus' criteria";
                return;
            }
            // The explicit JToken conversion to int? gives null for a JSON null; a value of 3
            // yields the clause AND LASTSTATUSID = 3, which comes last in the WHERE clause.
            int? workorderStatus = (int?)options.Criteria["wostatus"];
            string statusFilter = string.Empty;
            if (workorderStatus.HasValue)
            {
                statusFilter = $"AND LASTSTATUSID = {workorderStatus}";
            }


            // Unlike wostatus these keys are not checked first, so each must be in Criteria.
            List<string> workorderTags = options.Criteria["wotags"].ToObject<List<string>>();
            bool workorderTagsFilterAny = options.Criteria["wotagsany"].ToObject<bool>();
            List<string> woItemTags = options.Criteria["woitemtags"].ToObject<List<string>>();
            bool woItemTagsFilterAny = options.Criteria["woitemtagsany"].ToObject<bool>();

            string todayTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", workorderTags, workorderTagsFilterAny);
            string followingTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woItemTags, woItemTagsFilterAny);

            // The null scheduled user id test is met per joined row, so a work order is listed
            // when any of its items has no scheduled user or when it has no items at all, even if
            // other items are scheduled. DISTINCT folds duplicate rows and LIMIT 100 applies after
            // ordering by id.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                           SELECT distinct(AWORKORDER.ID), AWORKORDER.SERIAL,
                                AWORKORDER.SERVICEDATE,
                                ACUSTOMER.NAME,
                                AWORKORDER.NOTES,
                                AWORKORDER.LASTSTATUSID
                            FROM AWORKORDER
                            LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
                            LEFT JOIN AWORKORDERITEMSCHEDULEDUSER ON AWORKORDERITEM.ID = AWORKORDERITEMSCHEDULEDUSER.WORKORDERITEMID
                            LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID)
                            LEFT JOIN ACUSTOMER ON (AWORKORDER.CUSTOMERID = ACUSTOMER.ID)
                            WHERE (LASTSTATUSID IS NULL	OR AWORKORDERSTATUS.COMPLETED = FALSE)
                                AND AWORKORDERITEMSCHEDULEDUSER.ID IS NULL
                                 {todayTagsFilter} {followingTagsFilter}
                                {statusFilter}
                            ORDER BY AWORKORDER.ID ASC
                            ) t LIMIT 100";

            // Empty rather than null, so MetaQuery reads empty after a build.
            _metaQuery = string.Empty;
        }

    }//eoc



}//eons
