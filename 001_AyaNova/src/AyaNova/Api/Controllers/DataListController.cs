using System.Security.Claims;
using AyaNova.Api.ControllerHelpers;
using EnumsNET;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.DataList;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Serves paged, filtered rows for any registered data list, plus the list of keys and field
    /// definitions. Every action requires an authenticated caller.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/data-list")]
    [Produces("application/json")]
    [Authorize]
    public class DataListController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<DataListController> log;
        private readonly ApiServerState serverState;

        public DataListController(AyContext dbcontext,
                            ILogger<DataListController> logger,
                            ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>        
        /// List DataList objects with paging info as headers
        /// </summary>       
        /// <remarks>        
        /// </remarks>        
        /// <response code="200">List of DataList objects</response>        
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>       
        /// <response code="404">Not found</response>
        /// <response code="503">Server Unavailable</response>
        [HttpPost]
        public async Task<IActionResult> List([FromBody]DataListTableRequest tableRequest)
        {
            var UserId = UserIdFromContext.Id(HttpContext.Items);

            // User id 1 may still query while the server is closed. Every other user gets 503 with
            // the server's own reason code.
            if (!serverState.IsOpen && UserId != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }

            //Validate request data for missing key values          
            if (tableRequest.Limit == null ||
               tableRequest.Limit < 1)
                tableRequest.Limit = 25;


            // A missing offset starts at the first row. A missing or non-positive limit has
            // already become 25, so a request with neither set returns rows 0 to 24.
            if (tableRequest.Offset == null)
                tableRequest.Offset = 0;

            //Get user roles for checks against roles for select fields
            //e.g. some fields are HQ only
            var UserRoles = UserRolesFromContext.Roles(HttpContext.Items);
            var UType = UserTypeFromContext.Type(HttpContext.Items);

            try
            {
                //Get view override 
                var DLCBiz = DataListColumnViewBiz.GetBiz(ct, HttpContext);
                // The caller's saved column view for this list key is read before the list is
                // resolved. An unknown key therefore reaches the column view lookup first.
                DataListColumnView SavedView = await DLCBiz.GetAsync(UserId, tableRequest.DataListKey, true);

                //also bring in the filter if one is selected
                DataListSavedFilter SavedFilter = null;
                // A FilterId of 0 means no saved filter is applied, and the lookup is skipped.
                if (tableRequest.FilterId != 0)
                {
                    var savedFilterBiz = DataListSavedFilterBiz.GetBiz(ct, HttpContext);
                    SavedFilter = await savedFilterBiz.GetAsync(tableRequest.FilterId);
                }

                //Get processing object from factory
                var DataList = DataListFactory.GetAyaDataList(tableRequest.DataListKey, UserTranslationIdFromContext.Id(HttpContext.Items));
                // The factory returns null for an unknown key. That is reported as 400 with
                // NOT_FOUND, not as a 404 response.
                if (DataList == null)
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "DataListKey", "DataList \"" + tableRequest.DataListKey + "\" specified does not exist"));
                }

                //Make sure user has enough roles to do this at all
                if (!UserRoles.HasAnyFlags(DataList.AllowedRoles)) return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

                //Special handling of interaction with portal users, limit their view/filter options 
                var AllowedCustomerUserView = false;
                // Portal users must pass both the role check above and this ownership check. On
                // success their request now carries client criteria, so this has to run before the
                // processing options are built from tableRequest.
                if (UType == UserType.Customer || UType == UserType.HeadOffice)
                {
                    AllowedCustomerUserView = await HandleCustomerTypeUserDataListRequest(UserId, tableRequest);
                    if (!AllowedCustomerUserView) return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
                }
                //Setup processing parameters
                var dlo = new DataListTableProcessingOptions(tableRequest, DataList, SavedView, SavedFilter, UserId, UserRoles);

                //Get response
                DataListReturnData RetData = await DataListFetcher.GetResponseAsync(ct, dlo, DataList, UserRoles, log, UserId);
                // Paging values and client criteria on tableRequest have been overwritten by this
                // point. The returned data reflects the normalized request, not the raw body.
                return Ok(RetData);
            }
            catch (UnauthorizedAccessException)
            {
                // Access failures raised inside the biz or fetcher layers also become 403, the
                // same as the role checks above.
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            }
            catch (ArgumentOutOfRangeException aox)
            {
                // Range errors from processing are returned as 400 with the exception message as
                // the error text.
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, aox.Message));
            }
        }

        //Special handler for portal users that are limited to either
        // serviceWorkOrder lists or serviceRequest lists
        // or both
        //
        // According to option settings in portal user record        
        async Task<bool> HandleCustomerTypeUserDataListRequest(long currentUserId, DataListTableRequest tableRequest)
        {
            // A portal user's rights come from the stored user record, not from the token's
            // claims. If the record is missing, access is denied.
            var userRec = await ct.User.AsNoTracking().Where(x => x.Id == currentUserId).Select(x => new { x.UserType, x.CustomerId, x.HeadOfficeId }).SingleOrDefaultAsync();
            if (userRec == null) return false;
            //Is valid sub type for wo vs csr then set client filter criteria

            switch (tableRequest.DataListKey)
            {
                // Only these two list keys are open to portal users. Each one is also gated by a
                // global setting, and any other key is refused.
                case "CustomerServiceRequestDataList":
                    if (!ServerGlobalBizSettings.Cache.CustomerAllowCSR) return false;
                    break;
                case "CustomerWorkOrderDataList":
                    if (!ServerGlobalBizSettings.Cache.CustomerAllowViewWO) return false;
                    break;
                default:
                    return false;

            }

            switch (userRec.UserType)
            {
                case UserType.Customer:
                    // A null or zero customer id means the account is not linked to anything, so
                    // the request is refused rather than left unscoped.
                    if (userRec.CustomerId == null || userRec.CustomerId == 0) return false;
                    // The criteria take the form "id,type". For example, customer 42 becomes "42,"
                    // followed by the integer value of AyaType.Customer. Any client criteria the
                    // caller supplied are replaced.
                    tableRequest.ClientCriteria = $"{userRec.CustomerId},{(int)AyaType.Customer}";
                    break;

                case UserType.HeadOffice:
                    if (userRec.HeadOfficeId == null || userRec.HeadOfficeId == 0) return false;
                    tableRequest.ClientCriteria = $"{userRec.HeadOfficeId},{(int)AyaType.HeadOffice}";
                    break;

                // Only Customer and HeadOffice types can reach here from List. Any other type is
                // refused.
                default:
                    return false; //  401 Not authorized

            }
            return true;
        }

        /// <summary>
        /// Get all the possible DataListKey values 
        /// </summary>        
        [HttpGet("listkeys")]
        public ActionResult GetDataListKeys()
        {
            // Unlike the other actions, user id 1 gets no exemption here. Keys cannot be listed
            // while the server is closed.
            if (!serverState.IsOpen)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            return Ok(ApiOkResponse.Response(DataListFactory.GetListOfAllDataListKeyNames()));
        }

        /// <summary>
        /// Get all the possible fields for a given DataListKey 
        /// </summary>        
        [HttpGet("listfields")]
        public ActionResult GetDataListFields([FromQuery]string DataListKey)
        {
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            //Get processing object from factory
            var DataList = DataListFactory.GetAyaDataList(DataListKey, UserTranslationIdFromContext.Id(HttpContext.Items));
            if (DataList == null)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, "DataList \"" + DataListKey + "\" specified does not exist"));
            }

            //Exclude meta fields (like view model which picks up no matter what data list key is specified and is irrelevant anyway)
            var ret = DataList.FieldDefinitions.Where(z => !z.IsMeta);
            return Ok(ApiOkResponse.Response(ret));
        }
    }
}
