/*
 * Exposes create, read, update and delete endpoints for travel rate records, plus two lookup
 * lists, under a versioned route that requires an authenticated caller. Each action checks that
 * the server state is open, that the model state is valid and that the caller holds the right role
 * for the biz type, though the order of the last two checks varies between actions. The work
 * itself is then handed to a TravelRateBiz built fresh from the database context and the current
 * HTTP context. Its return value, or its Errors list, is turned into an HTTP status and a standard
 * response envelope.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/travel-rate")]
    [Produces("application/json")]
    [Authorize]
    public class TravelRateController : ControllerBase
    {
        /// <summary>
        /// Database context injected per request and passed into every TravelRateBiz instance; the
        /// controller never queries it directly.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<TravelRateController> log;
        /// <summary>
        /// Shared server state read at the start of every action, so no work is done while the
        /// server is not open.
        /// </summary>
        private readonly ApiServerState serverState;

        public TravelRateController(AyContext dbcontext, ILogger<TravelRateController> logger, ApiServerState apiServerState)
        {
            this.ct = dbcontext;
            this.log = logger;
            this.serverState = apiServerState;
        }

        /// <summary>
        /// Create TravelRate
        /// </summary>            
        /// <param name="newObject"></param>
        /// <param name="apiVersion"></param>
        [HttpPost]
        public async Task<IActionResult> PostTravelRate([FromBody] TravelRate newObject, ApiVersion apiVersion)
        {
            // Returns early, before any biz work or role check. The 503 body carries the server's
            // own error code and reason, so clients can tell why the request was refused.
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            


            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);

            // The role check reads the roles stored in HttpContext.Items for this request, keyed
            // by the biz object's type. Creating a record needs the create role.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Process create
            var created = await biz.CreateAsync(newObject);

            // A null result means the biz layer rejected the object, and its accumulated Errors
            // list becomes the 400 body. On success the response is 201 with a route back to
            // GetTravelRate, built from the new id and the requested API version.
            if (created == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            //Render response        
            return CreatedAtAction(nameof(GetTravelRate), new { id = created.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(created));
        }



        /// <summary>
        /// Get TravelRate
        /// </summary>            
        [HttpGet("{id}")]
        public async Task<IActionResult> GetTravelRate([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            


            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);
            // Reading a single rate needs the full-read role, not just any read access.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Process                       
            var result = await biz.GetAsync(id, true);
            //Render Response
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));
            // A null result from the biz layer was already turned into a 404 above, so this line
            // only ever wraps an existing record.
            return Ok(ApiOkResponse.Response(result));
        }







        /// <summary>
        /// Update TravelRate
        /// </summary>            
        [HttpPut]
        public async Task<IActionResult> PutTravelRate([FromBody] TravelRate updatedObject)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            


            // Unlike the create path, here model validation runs before the biz object is built
            // and before the role check.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            //Process update                       
            var putResult = await biz.PutAsync(updatedObject);

            //Render response
            if (putResult == null)
            {
                // A concurrency conflict among the errors becomes 409, so clients can tell a stale
                // update apart from invalid data. Every other failure falls through to 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the new concurrency value is returned, not the whole record.
            return Ok(ApiOkResponse.Response(new { concurrency = putResult.Concurrency }));
        }









        /// <summary>
        /// Delete TravelRate
        /// </summary>            
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteTravelRate([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            



            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);
            // Deletion needs the delete role. Any false result from DeleteAsync, whatever the
            // reason, is reported as a 400 with the biz errors.
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            //Process delete
            bool deleteResult = await biz.DeleteAsync(id);

            //Render response
            if (!deleteResult) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // A successful delete answers 204 with no body.
            return NoContent();
        }











        /// <summary>
        /// Get List of Units Labels we've used in existing Travel Rate object
        /// </summary>
        /// <returns></returns>
        [HttpGet("prior-unit-list")]
        public async Task<IActionResult> GetPriorUnits()
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            

            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);
            // The prior-unit list needs the same full-read role as fetching a single rate.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Process                       
            var result = await biz.GetPriorUnitsAsync();

            //Render Response
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));

            // Null from the biz layer maps to 404. Any non-null result, including an empty list,
            // goes back as 200.
            return Ok(ApiOkResponse.Response(result));
        }





        /// <summary>
        /// Get List of active Charge Cost Items that can be flagged as a rate hour option
        /// </summary>
        /// <returns></returns>
        [HttpGet("accounting-list")]
        public async Task<IActionResult> GetAccountingList()
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }            

            //Biz object
            var biz = TravelRateBiz.GetBiz(ct, HttpContext);
            // The accounting list follows the same rules as the prior-unit list: full-read role
            // required, null becomes 404 and anything else becomes 200.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Process                       
            var result = await biz.GetNameIdActiveChargeCostItemsAsync();

            //Render Response
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));

            return Ok(ApiOkResponse.Response(result));
        }




    }//eoc
}//eons
