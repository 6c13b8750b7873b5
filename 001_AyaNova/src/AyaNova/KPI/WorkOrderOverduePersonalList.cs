/*
 * Builds the SQL for the calling user's overdue open work orders: the same query as the all-users
 * overdue list plus a condition on the scheduled user. BuildQuery takes four tag criteria from the
 * request and the user id, assembles DataQuery and sets MetaQuery to an empty string; ErrorMessage
 * is never assigned. Both query properties stay null until BuildQuery runs.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.DataList;
using Newtonsoft.Json;

namespace AyaNova.KPI
{
    //Returns a data list of workorders for current user that are not complete and complete by date expired
    //plus criteria options on tags
    internal class WorkOrderOverduePersonalList : IAyaKPI
    {
        private string _metaQuery;

        /// <summary>
        /// Only the two tech roles may request this list.
        /// </summary>
        public AyaNova.Biz.AuthorizationRoles AllowedRoles { get { return AyaNova.Biz.AuthorizationRoles.TechRestricted | AyaNova.Biz.AuthorizationRoles.Tech; } }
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
            // These keys are read without a presence check, so each must be in Criteria.
            List<string> workorderTags = options.Criteria["wotags"].ToObject<List<string>>();
            bool workorderTagsFilterAny = options.Criteria["wotagsany"].ToObject<bool>();
            List<string> woItemTags = options.Criteria["woitemtags"].ToObject<List<string>>();
            bool woItemTagsFilterAny = options.Criteria["woitemtagsany"].ToObject<bool>();

            string todayTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", workorderTags, workorderTagsFilterAny);
            string followingTagsFilter = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woItemTags, woItemTagsFilterAny);

            

            // The userID test drops every row whose left-joined scheduled user is null, so only
            // work orders with an item scheduled to this user remain; for userId 7 the clause
            // reads userID = 7. DISTINCT folds repeated rows when several items are scheduled to
            // the same user, and LIMIT 100 is taken after ordering by id.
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
                                AND AWORKORDERITEMSCHEDULEDUSER.userID =  {userId}  {todayTagsFilter} {followingTagsFilter}
                                ORDER BY AWORKORDER.ID ASC                          
                            ) t LIMIT 100";

            // Empty rather than null, so MetaQuery reads empty after a build.
            _metaQuery = string.Empty;
        }



    }//eoc



}//eons
