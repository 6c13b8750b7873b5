using System;
using System.Security;
using System.Text.Json;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.DataList;

namespace AyaNova.KPI
{
//CSR open list
//DATA = list of open CSRs, optionally filtered by customer tags
internal class CSROpenList : IAyaKPI
{
    private string _metaQuery;
    private string _dataQuery;
    private string _errorMessage;
    /// <summary>
    /// Unlike the work order KPIs, this list leaves out Accounting.
    /// </summary>
    public AuthorizationRoles AllowedRoles => AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
    public string MetaQuery => _metaQuery;
    public string DataQuery => _dataQuery;
    public string ErrorMessage => _errorMessage;

const string fieldlist = @"ACUSTOMERSERVICEREQUEST.DATEREQUESTED,
                    ACUSTOMER.NAME AS CUSTOMERNAME,
                    ACUSTOMERSERVICEREQUEST.NAME AS CSRNAME,
                    ACUSTOMERSERVICEREQUEST.ID,
                    ACUSTOMERSERVICEREQUEST.PRIORITY";

    /// <summary>
    /// custtags and custtagsany are read without a presence check. A missing key, or a null
    /// Criteria, throws here instead of falling back to defaults.
    /// </summary>
    public void BuildQuery(KPIRequestOptions options, long userId)
    {
        //NOTE:  right now this assumes limit 100 and hard codes that, 
        //tried every way to get it to parameterize to no avail
        //don't currently have a need to pass in a limit as I agree for a Dashboard
        //it would only be confusing,

        System.Collections.Generic.List<String> custtags = options.Criteria["custtags"].ToObject<System.Collections.Generic.List<String>>();
        bool custtagsany = options.Criteria["custtagsany"].ToObject<bool>();

        //replace column names with query safe column names to select on
        var custtags_criteria = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("acustomer.tags", custtags, custtagsany);



        // row_to_json turns each row into one JSON object for the fetcher. STATUS = 0 selects open
        // requests, the oldest request comes first, and the result is capped at
        // KPI_LIST_MAX_ITEMS_TO_RETURN rows.
        _dataQuery = $@"SELECT row_to_json(t) as res from (
                                SELECT {fieldlist}
                                FROM ACUSTOMERSERVICEREQUEST
                                LEFT JOIN ACUSTOMER ON (ACUSTOMERSERVICEREQUEST.CUSTOMERID = ACUSTOMER.ID)
                                WHERE (ACUSTOMERSERVICEREQUEST.STATUS = 0) {custtags_criteria}
                                ORDER BY ACUSTOMERSERVICEREQUEST.DATEREQUESTED ASC
                            ) t LIMIT {KPIFetcher.KPI_LIST_MAX_ITEMS_TO_RETURN}";
        // An empty meta query tells the fetcher to skip the second read.
        _metaQuery = string.Empty;
    }


}
}
