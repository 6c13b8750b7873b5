/*
 * Provides create, read, update and delete over HTTP for unit models. Each action first answers
 * 503 when the server is not open, then builds a UnitModelBiz from the request context and checks
 * the caller's role on biz.BizType. Failures are read from biz.Errors and answered 400, except
 * that an update whose errors include a concurrency conflict is answered 409. Create answers 201
 * pointing at GetUnitModel, update returns just the new concurrency token, and delete answers 204.
 */
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Unit models: server-open check, role check on the UnitModel business type, then UnitModelBiz does the work.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/unit-model")]
    [Produces("application/json")]
    [Authorize]
    public class UnitModelController : ControllerBase
    {
        /// <summary>
        /// Per-request EF context handed to UnitModelBiz.GetBiz.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<UnitModelController> log;
        private readonly ApiServerState serverState;
        public UnitModelController(AyContext dbcontext, ILogger<UnitModelController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostUnitModel([FromBody] UnitModel newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The biz is created first since the role check reads biz.BizType from it.
            UnitModelBiz biz = UnitModelBiz.GetBiz(ct, HttpContext);
            // Create and read check rights before model validation, so a caller lacking rights
            // gets 403 whatever the body holds.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // CreateAsync returns null when it refuses the object, leaving its reasons in
            // biz.Errors.
            var result = await biz.CreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            // Id and API version go into the route values so the Location header resolves to
            // GetUnitModel under the same version.
            return CreatedAtAction(nameof(GetUnitModel), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        [HttpGet("{id}")]
        public async Task<IActionResult> GetUnitModel([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            UnitModelBiz biz = UnitModelBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.GetAsync(id, true);
            // No unit model with that id gives 404 with NOT_FOUND.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut]
        public async Task<IActionResult> PutUnitModel([FromBody] UnitModel updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Update and delete validate the model before checking rights, so an invalid body is
            // answered 400 ahead of any 403.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            UnitModelBiz biz = UnitModelBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.PutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict among the errors means the client's token is stale and is
                // answered 409; any other failure is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the new concurrency token is returned, for the client's next update.
            return Ok(ApiOkResponse.Response(new { Concurrency = result.Concurrency }));
        }


        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteUnitModel([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            UnitModelBiz biz = UnitModelBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.DeleteAsync(id);
            // DeleteAsync returning false becomes 400 with biz.Errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }
    }
}
