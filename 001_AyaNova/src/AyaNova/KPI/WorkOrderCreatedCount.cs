/*
 * Builds a chart query counting the work orders created in each DATE_TRUNC period of the requested
 * time span, optionally narrowed by work order and work order item tags. Each result row has X,
 * the start of a period, and Y, its count, ordered by X ascending; periods with no work orders do
 * not appear. BuildQuery sets ErrorMessage and stops at the first missing or invalid criterion.
 */
using System;
using System.Security;
using System.Text.Json;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.DataList;
using AyaNova.Util;

namespace AyaNova.KPI
{
internal class WorkOrderCreatedCount : IAyaKPI
{
    private string _metaQuery;
    private string _dataQuery;
    private string _errorMessage;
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
        // Needed because the interval is written between quotes in DATE_TRUNC below; for example
        // "week" passes and "weeks" is rejected.
        if (!KPIFetcher.IsValidInterval(interval))
        {
            _errorMessage = "Invalid 'interval' criteria";
            return;
        }
        //BUILD DATE FILTER QUERY FOR KPI
        //build the filter
        var woCreatedDateSpan_criteria = DataListSqlFilterCriteriaBuilder.DataFilterToColumnCriteria("aworkorder.createddate", Biz.UiFieldDataType.DateTime, "no-operator", timeSpan, options.ClientTimeStamp);


        // Each tag list and its any flag become a WHERE fragment from
        // TagFilterToSqlCriteriaHelper; the item fragment filters the AWORKORDERITEM rows brought
        // in by the LEFT JOIN.
        System.Collections.Generic.List<string> wotags = options.Criteria["wotags"].ToObject<System.Collections.Generic.List<String>>();
        bool wotagsany = options.Criteria["wotagsany"].ToObject<bool>();
        
        System.Collections.Generic.List<string> woitemtags = options.Criteria["woitemtags"].ToObject<System.Collections.Generic.List<String>>();
        bool woitemtagsany = options.Criteria["woitemtagsany"].ToObject<bool>();

        //replace column names with query safe column names to select on
        var wotags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorder.tags", wotags, wotagsany);
        var woitemtags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("aworkorderitem.tags", woitemtags, woitemtagsany);



        // COUNT(DISTINCT) is needed because the item join yields one row per item: a work order
        // with three items created in one week counts as 1, not 3.
        _dataQuery = $@"SELECT row_to_json(t) as res from (	
                                SELECT COUNT(DISTINCT AWORKORDER.ID) Y,
                                DATE_TRUNC('{interval}',AWORKORDER.createddate) X
                                FROM AWORKORDER
                                LEFT JOIN AWORKORDERITEM ON AWORKORDERITEM.WORKORDERID = AWORKORDER.ID
                                WHERE {woCreatedDateSpan_criteria} {wotags_criteria} {woitemtags_criteria}
                                GROUP BY X
                                ORDER BY X ASC                          
                            ) t";
        // An empty meta query makes KPIFetcher skip its second query.
        _metaQuery = string.Empty;

    }


}
}
