/*
 * Builds the SQL for a list of open work orders whose complete-by date has passed, narrowed by
 * work order tags and work order item tags. BuildQuery reads four tag criteria, turns each tag
 * list into a SQL fragment through the shared tag filter helper and stores the finished query in
 * DataQuery. MetaQuery is set to an empty string and ErrorMessage is never assigned. Both query
 * properties are null until BuildQuery has run.
 */
using System.Collections.Generic;
using AyaNova.DataList;
using Newtonsoft.Json;
namespace AyaNova.KPI
{
    //Returns a data list of workorders that are not complete and complete by date expired
    //plus criteria options on tags
    internal class WorkOrderOverdueAllList : IAyaKPI
    {
        private string _metaQuery;

        public AyaNova.Biz.AuthorizationRoles AllowedRoles { get { return AyaNova.Biz.AuthorizationRoles.BizAdminRestricted | AyaNova.Biz.AuthorizationRoles.BizAdmin | AyaNova.Biz.AuthorizationRoles.ServiceRestricted | AyaNova.Biz.AuthorizationRoles.Service | AyaNova.Biz.AuthorizationRoles.Accounting; } }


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
            // All four keys are read without a presence check, so each must be in Criteria; each
            // tag list and its any flag go to the helper together.
            List<string> workorderTags = options.Criteria["wotags"].ToObject<List<string>>();
            bool workorderTagsFilterAny = options.Criteria["wotagsany"].ToObject<bool>();
            List<string> woItemTags = options.Criteria["woitemtags"].ToObject<List<string>>();
            bool woItemTagsFilterAny = options.Criteria["woitemtagsany"].ToObject<bool>();

            // Each fragment is placed straight after the fixed conditions in the WHERE clause
            // below, so it must read as a continuation of that clause.
            string todayTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", workorderTags, workorderTagsFilterAny);
            string followingTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woItemTags, woItemTagsFilterAny);


            // A work order can appear once per joined item and scheduled user row; DISTINCT over
            // the selected work order columns folds those copies into one. Open means no last
            // status or a status not marked completed, and a null complete-by date never passes
            // the date test. LIMIT 100 is applied after ordering by id.
            _dataQuery = $@"SELECT row_to_json(t) as res from (	
                                SELECT distinct(AWORKORDER.ID),
                                AWORKORDER.SERIAL,
                                AWORKORDER.completebydate,
                                ACUSTOMER.NAME,
                                AWORKORDER.NOTES,
                                AWORKORDER.LASTSTATUSID
                                FROM AWORKORDER
                                LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
                                LEFT JOIN AWORKORDERITEMSCHEDULEDUSER ON AWORKORDERITEM.ID = AWORKORDERITEMSCHEDULEDUSER.WORKORDERITEMID
                                LEFT JOIN AWORKORDERSTATUS ON (AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID)
                                LEFT JOIN ACUSTOMER ON (AWORKORDER.CUSTOMERID = ACUSTOMER.ID)
                                WHERE (LASTSTATUSID IS NULL	OR AWORKORDERSTATUS.COMPLETED = FALSE) and aworkorder.completebydate < now()
                                 {todayTagsFilter} {followingTagsFilter}
                                ORDER BY AWORKORDER.ID ASC                          
                            ) t LIMIT 100";

            // Empty rather than null, so MetaQuery reads empty once the query is built.
            _metaQuery = string.Empty;
        }

    }//eoc



}//eons
