/*
 * Exposes quote status records over a versioned JSON API, with create, read, update and delete
 * actions and a list split by who may select each status. Each action first refuses with 503 while
 * serverState reports the server closed. It then checks the caller's role for the business type
 * and hands the work to a QuoteStatusBiz built from the shared database context and the current
 * request. The biz reports failure by returning null or false and filling its Errors list, which
 * the actions turn into 400, 404 or 409 responses.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using EnumsNET;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Produces("application/json")]
    [Authorize]
    [Route("api/v{version:apiVersion}/quote-status")]
    public class QuoteStatusController : ControllerBase
    {
        /// <summary>
        /// Database context that is handed to QuoteStatusBiz.GetBiz in most actions and queried
        /// directly by StatusList.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<QuoteStatusController> log;
        /// <summary>
        /// Shared server state checked at the start of every action; when it is not open, its error
        /// code and reason go back in the 503 body.
        /// </summary>
        private readonly ApiServerState serverState;


        public QuoteStatusController(AyContext dbcontext, ILogger<QuoteStatusController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // POST: api/QuoteStatus
        [HttpPost]
        public async Task<IActionResult> PostQuoteStatus([FromBody] QuoteStatus newObject, ApiVersion apiVersion)
        {
            // The closed check runs before any role check or database work, so no action touches
            // data while the server is closed.
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //SECURITY
            var biz = QuoteStatusBiz.GetBiz(ct, HttpContext);
            // In this action the role check comes before the model state check, so a caller
            // without the create role gets 403 even with an invalid body.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result means the biz rejected the object, and its reasons are in biz.Errors.
            var result = await biz.CreateAsync(newObject);

            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route values carry the API version as well as the new id, so the Location header
            // points at GetQuoteStatus under the same versioned route.
            return CreatedAtAction(nameof(GetQuoteStatus), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        // GET: api/QuoteStatus/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetQuoteStatus([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //SECURITY
            var biz = QuoteStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var result = await biz.GetAsync(id, true);

            // A missing record gives 404 here, with no biz errors attached.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));

            return Ok(ApiOkResponse.Response(result));
        }



        // PUT: api/QuoteStatus
        [HttpPut]
        public async Task<IActionResult> PutQuoteStatus([FromBody] QuoteStatus updatedObject)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            // Here the model state check runs before the role check, so an invalid body gets 400
            // even without the modify role.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //SECURITY
            var biz = QuoteStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.PutAsync(updatedObject);

            if (result == null)
            {
                // Only a concurrency conflict reported by the biz maps to 409; every other failure
                // is a 400 carrying the biz errors.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the record's new concurrency value is returned, not the whole record.
            return Ok(ApiOkResponse.Response(new { concurrency = result.Concurrency }));
        }



        // DELETE: api/QuoteStatus/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteQuoteStatus([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //SECURITY
            var biz = QuoteStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.DeleteAsync(id);

            // DeleteAsync returns a bool rather than an object; false means the biz refused the
            // delete and recorded why in Errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();
        }


        // GET: api/QuoteStatus/list
        [HttpGet("list")]
        public async Task<IActionResult> StatusList()
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //SECURITY 
            if (!Authorized.HasSelectRole(HttpContext.Items, AyaType.QuoteStatus))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //All statuses
            var all = await ct.QuoteStatus.AsNoTracking().OrderBy(z => z.Name).ToListAsync();

            //Only those the current user may select
            var currentUserRoles = UserRolesFromContext.Roles(HttpContext.Items);
            // A status is kept when the caller's roles share at least one flag with its
            // SelectRoles. For example, a caller holding a single role sees a status only if that
            // role is among the status's SelectRoles. The filtered list keeps the name order of
            // the full list.
            var iCanList = all.Where(z => currentUserRoles.HasAnyFlags(z.SelectRoles)).ToList();

            // The response carries both the full list and the caller's selectable subset.
            return Ok(ApiOkResponse.Response(new
            {
                all = all,
                iCanList = iCanList,
            }));
        }
    }
}
