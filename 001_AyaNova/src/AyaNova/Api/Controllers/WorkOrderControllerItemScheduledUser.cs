/*
 * Handles the REST endpoints for the people booked on a work order item: create, read, update,
 * delete, and a schedule-info view. Each action runs the same gate sequence on the shared
 * controller state (serverState, ct). It answers 503 while the server is not open, obtains a
 * WorkOrderBiz bound to the request, checks the caller's role for the WorkOrderItemScheduledUser
 * type, then hands the model or id to a ScheduledUser method on the biz. A null or false result
 * from the biz means it recorded errors in biz.Errors, which become the response body. Create,
 * update and delete also refuse callers whose UserIsRestrictedType flag is set, while both read
 * actions check only the full-read role.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_SCHEDULEDUSER
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemScheduledUser</response>
        [HttpPost("items/scheduled-users")]
        public async Task<IActionResult> PostWorkOrderItemScheduledUser([FromBody] AyaNova.Models.WorkOrderItemScheduledUser newObject, ApiVersion apiVersion)
        {
            // The closed-server check comes first, so no biz is built and no roles are read while
            // the server is not open; the reply carries the server's own error code and reason.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Authorization is tested before the body's model state, so a caller lacking the
            // create role, or flagged restricted, gets 403 even when the posted object is also
            // invalid.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // A null return means the biz rejected the object; its Errors list says why and goes
            // back as 400.
            var result = await biz.ScheduledUserCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The action name and the WorkOrderItemScheduledUserId key must match the read action
            // and its route parameter, or the Location link cannot be built; the version value
            // keeps the link on the caller's API version.
            return CreatedAtAction("GetWorkOrderItemScheduledUser", new { WorkOrderItemScheduledUserId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemScheduledUser</returns>
        [HttpGet("items/scheduled-users/{WorkOrderItemScheduledUserId}")]
        public async Task<IActionResult> GetWorkOrderItemScheduledUser([FromRoute] long WorkOrderItemScheduledUserId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // A null result maps to 404 with a bare NOT_FOUND code and no biz errors attached.
            var result = await biz.ScheduledUserGetAsync(WorkOrderItemScheduledUserId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemScheduledUser
        // </summary>
        // <response code="200">Updated WorkOrderItemScheduledUser object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/scheduled-users")]
        public async Task<IActionResult> PutWorkOrderItemScheduledUser([FromBody] AyaNova.Models.WorkOrderItemScheduledUser updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Here model state is checked before authorization, the reverse of create, so an
            // invalid body returns 400 even to a caller without modify rights.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ScheduledUserPutAsync(updatedObject);
            if (result == null)
            {
                // Only a CONCURRENCY_CONFLICT among the errors turns the failure into 409; any
                // other error set, such as validation errors alone, stays 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemScheduledUser
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/scheduled-users/{WorkOrderItemScheduledUserId}")]
        public async Task<IActionResult> DeleteWorkOrderItemScheduledUser([FromRoute] long WorkOrderItemScheduledUserId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Delete reports failure as false rather than null, and the action has no separate
            // not-found path: every false result maps to 400 with the biz errors.
            var result = await biz.ScheduledUserDeleteAsync(WorkOrderItemScheduledUserId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
        // <summary>
        // Schedule popup info for a scheduled user (work order, item and booking fields)
        // </summary>
        [HttpGet("items/scheduled-users/sched-info/{id}")]
        public async Task<IActionResult> GetScheduledUserScheduleInfoView([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // Guarded by the same full-read role as GetWorkOrderItemScheduledUser, so any caller
            // who can read a booking can also read this view; a null result again maps to 404.
            var result = await biz.ScheduledUserGetScheduleInfoViewAsync(id, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }
    }//eoc
}//eons
