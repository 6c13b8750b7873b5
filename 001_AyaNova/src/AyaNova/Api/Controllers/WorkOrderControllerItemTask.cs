/*
 * Exposes create, read, update and delete endpoints for tasks on a work order item, as another
 * part of the partial WorkOrderController. Each action checks that the server is open, builds a
 * WorkOrderBiz for the request and tests the caller's role for WorkOrderItemTask before calling
 * the matching Task method on the biz. Create and delete also turn away callers whose
 * UserIsRestrictedType flag is set. Update checks only the modify role, so such a caller who holds
 * that role reaches TaskPutAsync. Failures surface through the biz's Errors list: 400 in general,
 * 409 on a concurrency conflict, 404 for a null read.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_TASK
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemTask</response>
        [HttpPost("items/tasks")]
        public async Task<IActionResult> PostWorkOrderItemTask([FromBody] AyaNova.Models.WorkOrderItemTask newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The role check precedes model-state validation, so 403 wins over 400 when both
            // apply.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemTask) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.TaskCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The key name WorkOrderItemTaskId must stay identical to the read action's route
            // parameter, or CreatedAtAction cannot build the Location link.
            return CreatedAtAction("GetWorkOrderItemTask", new { WorkOrderItemTaskId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemTask</returns>
        [HttpGet("items/tasks/{WorkOrderItemTaskId}")]
        public async Task<IActionResult> GetWorkOrderItemTask([FromRoute] long WorkOrderItemTaskId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Reading a task needs only the full-read role; no restricted-user flag is consulted.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemTask)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.TaskGetAsync(WorkOrderItemTaskId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemTask
        // </summary>
        // <response code="200">Updated WorkOrderItemTask object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/tasks")]
        public async Task<IActionResult> PutWorkOrderItemTask([FromBody] AyaNova.Models.WorkOrderItemTask updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Body validation runs before the biz is created and before the role check, so
            // malformed input gets 400 whatever the caller's rights.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemTask)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.TaskPutAsync(updatedObject);
            if (result == null)
            {
                // Exists scans the whole error list, so one CONCURRENCY_CONFLICT entry makes the
                // reply 409 even when other errors are also present.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemTask
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/tasks/{WorkOrderItemTaskId}")]
        public async Task<IActionResult> DeleteWorkOrderItemTask([FromRoute] long WorkOrderItemTaskId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemTask) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false result becomes 400 with the biz errors; success returns 204 with an empty
            // body.
            var result = await biz.TaskDeleteAsync(WorkOrderItemTaskId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
