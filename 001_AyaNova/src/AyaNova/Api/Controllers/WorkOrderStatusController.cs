/*
 * Serves the REST routes for work order statuses. Each action first answers 503 while the server
 * state is not open. It then checks the caller's role for the WorkOrderStatus type and hands the
 * request to a WorkOrderStatusBiz built from the database context and the current request. A null
 * or false result from the biz becomes an error response carrying the errors the biz collected.
 * The list route skips the biz: it reads the table directly and filters it by the caller's roles.
 */
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using System.Linq;
using Asp.Versioning;
using EnumsNET;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Work order statuses (the states a work order moves through): server-open check, role check on the WorkOrderStatus business type, then WorkOrderStatusBiz does the work.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/work-order-status")]
    [Produces("application/json")]
    [Authorize]
    public class WorkOrderStatusController : ControllerBase
    {
        /// <summary>
        /// Database context injected per request; it is passed into each WorkOrderStatusBiz and is
        /// also read directly by the list route.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<WorkOrderStatusController> log;
        /// <summary>
        /// Shared server state. Whenever IsOpen is false, every action answers 503 with its error
        /// code and reason before any role or input check.
        /// </summary>
        private readonly ApiServerState serverState;
        public WorkOrderStatusController(AyContext dbcontext, ILogger<WorkOrderStatusController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostWorkOrderStatus([FromBody] WorkOrderStatus newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.CreateAsync(newObject);
            // A null result means the biz rejected the new object, and its Errors list says why,
            // so that list is sent back with 400.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            // Answers 201 with a location built from GetWorkOrderStatus, the new id and this
            // request's API version, so the created status can be fetched at the versioned route.
            return CreatedAtAction(nameof(GetWorkOrderStatus), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        [HttpGet("{id}")]
        public async Task<IActionResult> GetWorkOrderStatus([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.GetAsync(id, true);
            // A null result is answered as 404 with the NOT_FOUND code rather than with the biz
            // errors.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut]
        public async Task<IActionResult> PutWorkOrderStatus([FromBody] WorkOrderStatus updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Unlike create and get, model state is checked here before the biz is built and the
            // role is checked, so malformed input gets 400 even from a caller without modify
            // rights.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.PutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict means the stored record changed since the client read it;
                // that case becomes 409, and any other failure stays 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the new concurrency token is returned, and the client needs it for its next
            // update of the same status.
            return Ok(ApiOkResponse.Response(new { Concurrency = result.Concurrency }));
        }


        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteWorkOrderStatus([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // As in the update route, malformed input is answered 400 before the delete role is
            // checked.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.DeleteAsync(id);
            // False means the biz refused the delete, and its Errors go back as 400; success is
            // 204 with no body.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }

        [HttpGet("list")]
        public async Task<IActionResult> StatusList()
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Select rights are checked against the type value itself, since no biz object is
            // built for this route.
            if (!Authorized.HasSelectRole(HttpContext.Items, AyaType.WorkOrderStatus))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // Every status is read untracked and sorted by name, and both lists in the response
            // keep that order.
            var all = await ct.WorkOrderStatus.AsNoTracking().OrderBy(z => z.Name).ToListAsync();
            //Only those the current user may select
            var currentUserRoles = UserRolesFromContext.Roles(HttpContext.Items);
            // HasAnyFlags keeps a status when the user's role mask shares at least one bit with
            // its SelectRoles mask. For example, user roles Service|Tech = 264 and a status with
            // SelectRoles Tech = 256 give 256, so it is listed. A status with SelectRoles BizAdmin
            // = 2 gives 0 and is left out.
            var iCanList = all.Where(z => currentUserRoles.HasAnyFlags(z.SelectRoles)).ToList();
            // Both lists are returned, so a status the user may not select can still be looked up
            // in all.
            return Ok(ApiOkResponse.Response(new { all = all, iCanList = iCanList }));
        }
    }
}
