/*
 * Reads and updates one user's options, keyed by the user id in the route. Reading another user's
 * options needs full read rights on users or customers, while update leaves that decision to
 * UserOptionsBiz.PutAsync, whose NOT_AUTHORIZED error becomes 403. Update first loads the stored
 * row, passes it and the incoming object to PutAsync, and maps a DbUpdateConcurrencyException to
 * 409.
 */
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// A user's options (e-mail, phones, translation, colour, ...), one row per user, addressed by the user's id.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/user-option")]
    [Produces("application/json")]
    [Authorize]
    public class UserOptionsController : ControllerBase
    {
        /// <summary>
        /// Per-request EF context passed straight into each UserOptionsBiz.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<UserOptionsController> log;
        private readonly ApiServerState serverState;
        public UserOptionsController(AyContext dbcontext, ILogger<UserOptionsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpGet("{id}")]
        public async Task<IActionResult> GetUserOptions([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The caller's own id decides whether this is a read of their own options.
            long currentUserId = UserIdFromContext.Id(HttpContext.Items);
            // Own options always; another user's need read rights on users or (for outside contacts) customers
            if (id != currentUserId && !Authorized.HasReadFullRole(HttpContext.Items, AyaType.User) && !Authorized.HasReadFullRole(HttpContext.Items, AyaType.Customer))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Unlike the other controllers this builds the biz directly, with the caller's id and
            // roles.
            var biz = new UserOptionsBiz(ct, currentUserId, UserRolesFromContext.Roles(HttpContext.Items));
            var result = await biz.GetAsync(id);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut("{id}")]
        public async Task<IActionResult> PutUserOptions([FromRoute] long id, [FromBody] UserOptions updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // UserOptionsBiz.PutAsync checks who may change another user's options
            var biz = new UserOptionsBiz(ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items));
            // The stored row is loaded first, so an unknown id gives 404 before any change is
            // tried.
            var dbObject = await biz.GetAsync(id);
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            bool ok;
            // A stale concurrency token shows up as DbUpdateConcurrencyException thrown from
            // PutAsync, not as an error entry, so it is caught here and answered 409.
            try { ok = await biz.PutAsync(dbObject, updatedObject); }
            catch (DbUpdateConcurrencyException)
            {
                return StatusCode(409, new ApiErrorResponse(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror", null));
            }
            if (!ok)
            {
                // A NOT_AUTHORIZED error from the biz becomes 403; every other failure becomes 400
                // with the biz errors.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.NOT_AUTHORIZED))
                    return StatusCode(403, new ApiNotAuthorizedResponse());
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // The concurrency value is read from dbObject, the stored row passed into PutAsync,
            // not from the request body.
            return Ok(ApiOkResponse.Response(new { Concurrency = dbObject.Concurrency }));
        }
    }
}
