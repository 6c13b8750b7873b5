/*
 * Provides create, read, update and delete endpoints for units attached to a work order item, as
 * part of the partial WorkOrderController. Each action checks server availability, builds a
 * WorkOrderBiz from the request context and checks the caller's role for WorkOrderItemUnit before
 * delegating to a Unit method on the biz. Create, update and delete also refuse callers with
 * UserIsRestrictedType set. The read instead refuses callers with UserIsSubContractorRestricted
 * set, which is a different flag. The biz reports failure through null or false results plus its
 * Errors list.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_UNIT
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemUnit</response>
        [HttpPost("items/units")]
        public async Task<IActionResult> PostWorkOrderItemUnit([FromBody] AyaNova.Models.WorkOrderItemUnit newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The role and the restricted flag are both evaluated before the body's model state,
            // so either one yields 403 ahead of any 400.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.UnitCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The anonymous key WorkOrderItemUnitId must match the read action's route parameter
            // so the Location link resolves.
            return CreatedAtAction("GetWorkOrderItemUnit", new { WorkOrderItemUnitId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemUnit</returns>
        [HttpGet("items/units/{WorkOrderItemUnitId}")]
        public async Task<IActionResult> GetWorkOrderItemUnit([FromRoute] long WorkOrderItemUnitId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Reading needs the full-read role and a false UserIsSubContractorRestricted; a caller
            // failing either gets 403 before the biz is asked for the unit.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemUnit) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.UnitGetAsync(WorkOrderItemUnitId, true);
            // A null result maps to 404 with a bare NOT_FOUND code.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemUnit
        // </summary>
        // <response code="200">Updated WorkOrderItemUnit object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/units")]
        public async Task<IActionResult> PutWorkOrderItemUnit([FromBody] AyaNova.Models.WorkOrderItemUnit updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Body validation comes before building the biz and before the role check, so an
            // invalid body is answered with 400 first.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.UnitPutAsync(updatedObject);
            if (result == null)
            {
                // 409 is chosen only when a concurrency conflict is among the errors; any other
                // failure gives 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemUnit
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/units/{WorkOrderItemUnitId}")]
        public async Task<IActionResult> DeleteWorkOrderItemUnit([FromRoute] long WorkOrderItemUnitId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false result from UnitDeleteAsync maps to 400; there is no separate 404 path for
            // deletes.
            var result = await biz.UnitDeleteAsync(WorkOrderItemUnitId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
