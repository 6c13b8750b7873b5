using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Models;
using System.Linq;
using System;
using System.Threading.Tasks;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{
    // <summary>
    // PM
    // </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/pm")]
    [Produces("application/json")]
    [Authorize]
    public partial class PMController : ControllerBase
    {
        /// <summary>
        /// Database context for this request; every business object built below shares it, so all
        /// their reads and writes happen in one unit of work.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<PMController> log;
        private readonly ApiServerState serverState;

        /// <summary>
        /// All three dependencies arrive through dependency injection. Each action builds a fresh
        /// PMBiz from the context and the current HttpContext rather than keeping one in a field.
        /// </summary>
        public PMController(AyContext dbcontext, ILogger<PMController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext; log = logger; serverState = apiServerState;
        }

        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PM</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost()]
        public async Task<IActionResult> PostPM([FromBody] AyaNova.Models.PM newObject, ApiVersion apiVersion)
        {
            // Every action checks server availability first, so a closed server answers 503 with
            // its own code and reason before any role check or database access.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // The create role is checked against biz.BizType, so this method depends on the
            // business object being built before the check.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }


            // Only the schedule header is accepted here. Any items in the body are rejected
            // outright, never silently dropped, and children go through the items routes.
            if (newObject.Items.Count > 0)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order POST route accepts header only; POST Work order descendants separately"));

            // A null result means the business layer refused the create and recorded the reasons
            // in biz.Errors.
            var result = await biz.PMCreateAsync(newObject, true);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route values must match GetPM's parameter name "id" and carry the API version,
            // or the Location header cannot be built.
            return CreatedAtAction("GetPM", new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <summary>
        // Gets a specific PM
        // </summary>
        // <returns>A single item of type PM</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("{id}")]
        public async Task<IActionResult> GetPM([FromRoute] long id)
        {
            // Same gate order as the create: availability, then role, then model state.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag arguments are passed straight through to PMGetAsync. A null result becomes
            // 404, whether the record is missing or was withheld by the business layer.
            var result = await biz.PMGetAsync(id, true, true, false);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PM
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PM object</returns>
        // <response code="200">Updated PM object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut]
        public async Task<IActionResult> PutPM([FromBody] AyaNova.Models.PM updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Model state is checked before the business object is built, unlike the create, so
            // malformed bodies fail with 400 even for users who lack the role.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // Same header-only rule as the create; children are updated through their own routes.
            if (updatedObject.Items.Count > 0)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order PUT route accepts header only; PUT Work order descendants separately"));

            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users are refused here even if they hold the modify role.
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PMPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict is reported as 409 so the client can reload and retry.
                // Every other refusal is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PM
        // </summary>
        // <param name="id"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeletePM([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // The type is named directly as AyaType.PM instead of biz.BizType. Restricted users
            // may not delete even with the role.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PM) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // False means the delete was refused. biz.Errors carries the reason, which is returned
            // as 400.
            var result = await biz.PMDeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }

        // <summary>
        // Get PM ID from supplied number
        // </summary>
        // <param name="number"></param>
        // <returns>HTTP OK with id or NOT FOUND</returns>
        // <response code="200">Object found</response>
        // <response code="404">Not found</response>
        [HttpGet("id-from-number/{number}")]
        public async Task<IActionResult> GetPMIdFromNumber([FromRoute] long number)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // This route queries the context directly without a business object, so the role is
            // checked against the literal type.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PM)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // SingleOrDefaultAsync throws if two schedules share a serial. When no row matches,
            // the id defaults to 0.
            var id = await ct.PM.AsNoTracking().Where(z => z.Serial == number).Select(z => z.Id).SingleOrDefaultAsync();
            // Zero is the default for "no row", so an id of 0 is treated as not found.
            if (id == 0)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(id));
        }

    }//eoc
}//eons
