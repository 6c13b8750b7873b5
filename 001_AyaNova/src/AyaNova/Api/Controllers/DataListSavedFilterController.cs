using System.Security.Claims;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using AyaNova.Biz;
using AyaNova.Models;
using EnumsNET;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// CRUD endpoints for saved data list filters. Every action checks server state, then model
    /// state, then delegates to DataListSavedFilterBiz, which reports failures through its Errors
    /// list.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/" + "data-list-filter")]
    [Produces("application/json")]
    [Authorize]
    public class DataListSavedFilterController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<DataListSavedFilterController> log;
        private readonly ApiServerState serverState;

        public DataListSavedFilterController(AyContext dbcontext, ILogger<DataListSavedFilterController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        #region DataListSavedFilter

        /// <summary>
        /// Fetch a individual DataListSavedFilter
        /// </summary>
        /// <response code="200">Found the DataListSavedFilter object you requested</response>
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>
        /// <response code="404">DataListSavedFilter object you requested does not exist</response>
        /// <response code="503">Server Unavailable</response>
        [HttpGet("{id}")]

        public async Task<IActionResult> GetDataListSavedFilter([FromRoute] long id)
        {
            // User id 1 can still reach these endpoints while the server is closed. All other
            // users get 503.
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            var biz = DataListSavedFilterBiz.GetBiz(ct, HttpContext);
            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }

            // A null result covers both a filter that does not exist and one the biz layer will
            // not return. Both come back as 404.
            var DataListSavedFilter = await biz.GetAsync(id);
            if (DataListSavedFilter == null)
            {
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }
            else
            {
                return Ok(ApiOkResponse.Response(DataListSavedFilter));
            }
        }

        /// <summary>
        /// Get list of DatalListSavedFilter
        /// </summary>
        /// <remarks>
        /// 
        /// ## DataListSavedFilter LIST: REQUEST
        ///     GET api/v8/data-list-filter/list?ListKey=CustomerData
        ///       
        /// </remarks>
        /// <response code="200">Found the DataListSavedFilter object you requested</response>
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>
        /// <response code="503">Server Unavailable</response>
        [HttpGet("list", Name = "DataListSavedFilterList")]
        public async Task<IActionResult> DataListSavedFilterList([FromQuery]string ListKey)
        {

            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }

            var service = DataListSavedFilterBiz.GetBiz(ct, HttpContext);
            // ListKey is passed through unchecked. Any filtering by list or by user happens in the
            // biz layer.
            var ret = await service.GetViewListAsync(ListKey);
            return Ok(ApiOkResponse.Response(ret));
        }





        /// <summary>
        /// Update existing DataListSavedFilter
        /// </summary>
        /// <response code="200">Ok, DataListSavedFilter updated</response>
        /// <response code="400">The request is missing data or there's a model validation error, check response body for details</response>
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>
        /// <response code="404">DataListSavedFilter object you requested does not exist</response>
        /// <response code="409">Revision conflict, DataListSavedFilter object you're trying to update has already been altered since you fetched it, re-fetch and try again</response>
        /// <response code="503">Server Unavailable</response>
        [HttpPut]
        public async Task<IActionResult> PutDataListSavedFilter([FromBody]DataListSavedFilter updatedObject)
        {

            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }

            var biz = DataListSavedFilterBiz.GetBiz(ct, HttpContext);
            // A null result means the update failed. The biz Errors list decides whether that
            // failure becomes 409 or 400.
            var serverObj = await biz.PutAsync(updatedObject);
            if (serverObj == null)
            {
                // A concurrency conflict means the stored filter changed after the client fetched
                // it. The client must re-fetch to get a current Concurrency value before retrying.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT)) return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            else
            {
                // Only the new Concurrency value is returned. The client needs it to send a
                // further update without getting a conflict.
                return Ok(ApiOkResponse.Response(new { serverObj.Concurrency }));
            }
        }


        /// <summary>
        /// Create a DataListSavedFilter
        /// </summary>  
        /// <response code="201">Created</response>
        /// <response code="400">Badly formed or invalid body</response>
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>
        /// <response code="503">Server Unavailable</response>
        [HttpPost]
        public async Task<IActionResult> PostDataListSavedFilter([FromBody] Models.DataListSavedFilter inObj, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            var biz = DataListSavedFilterBiz.GetBiz(ct, HttpContext);

            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }
            //Exceptional condition, default filters are created at server start but the user might try to add one since
            //there is no enforcement at the controller end, so fail that.
            if (inObj.DefaultFilter)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "default", "Default filters can only be created internally"));
            }

            var serverObj = await biz.CreateAsync(inObj);
            if (serverObj == null)
            {
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            else
            {
                // The Location header points at GetDataListSavedFilter. The route's version
                // segment is filled from the request's API version.
                return CreatedAtAction(nameof(GetDataListSavedFilter), new { id = serverObj.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(serverObj));
            }
        }


        /// <summary>
        /// Delete an DataListSavedFilter
        /// </summary>        
        /// <remarks>       
        /// </remarks>       
        /// <response code="204">DataListSavedFilter was successfully deleted</response>       
        /// <response code="400">The request is missing data or there's a model validation error, check response body for details</response>
        /// <response code="401">Unauthorized, you did not include the authorization header with a valid token</response>
        /// <response code="404">Not found</response>
        /// <response code="409">Cannot be deleted while relationships are in place, refer to error response body for details</response>
        /// <response code="503">Server Unavailable</response>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteDataListSavedFilter([FromRoute]long id)
        {
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(new ApiErrorResponse(ModelState));
            }

            var biz = DataListSavedFilterBiz.GetBiz(ct, HttpContext);
            // The filter is loaded first so a missing id gives 404. DeleteAsync then receives the
            // loaded entity rather than the id.
            var serverObj = await biz.GetAsync(id);
            if (serverObj == null)
            {
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }
            bool success = await biz.DeleteAsync(serverObj);

            // A failed delete always returns 400 with the biz errors, including relationship
            // conflicts. No 409 is produced on this path.
            if (!success)
            {
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            else
            {
                return NoContent();
            }
        }

        #endregion
    }
}
