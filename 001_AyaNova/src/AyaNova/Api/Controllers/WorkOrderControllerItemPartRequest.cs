/*
 * Serves HTTP create, read, update and delete for work order item part requests, each action
 * delegating to a WorkOrderBiz obtained from GetBiz. Each action returns 503 while serverState is
 * not open, checks the role for AyaType.WorkOrderItemPartRequest, validates the bound model, and
 * then calls the PartRequest*Async method. Create, update and delete refuse users for whom
 * UserIsRestrictedType is set. Read refuses only UserIsSubContractorRestricted users. The biz
 * reports failure as null or false with details in biz.Errors, which the actions convert to 400,
 * 404 or 409.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_PARTREQUEST
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemPartRequest</response>
        [HttpPost("items/part-requests")]
        public async Task<IActionResult> PostWorkOrderItemPartRequest([FromBody] AyaNova.Models.WorkOrderItemPartRequest newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The biz must exist before this check because the restricted-type flag is read from
            // it. Either failing condition returns 403.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemPartRequest) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            // In create, model validation follows authorization, so unauthorized callers see 403
            // before any body error.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.PartRequestCreateAsync(newObject);
            // A null result means PartRequestCreateAsync refused the request, and biz.Errors
            // becomes the 400 body.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The key WorkOrderItemPartRequestId must equal the GET route parameter name so the
            // Location header resolves. For example, id 8 gives items/part-requests/8.
            return CreatedAtAction("GetWorkOrderItemPartRequest", new { WorkOrderItemPartRequestId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemPartRequest</returns>
        [HttpGet("items/part-requests/{WorkOrderItemPartRequestId}")]
        public async Task<IActionResult> GetWorkOrderItemPartRequest([FromRoute] long WorkOrderItemPartRequestId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Read applies only the UserIsSubContractorRestricted refusal, which is looser than
            // the write actions' restricted-type check.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemPartRequest) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.PartRequestGetAsync(WorkOrderItemPartRequestId, true);
            // A null from PartRequestGetAsync becomes 404. The true argument is passed through
            // unchanged.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemPartRequest
        // </summary>
        // <response code="200">Updated WorkOrderItemPartRequest object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/part-requests")]
        public async Task<IActionResult> PutWorkOrderItemPartRequest([FromBody] AyaNova.Models.WorkOrderItemPartRequest updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Update validates before building the biz and checking the role, so an invalid body
            // gets 400 first.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemPartRequest) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PartRequestPutAsync(updatedObject);
            if (result == null)
            {
                // A single concurrency conflict among the errors makes the response 409. Other
                // failures stay 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemPartRequest
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/part-requests/{WorkOrderItemPartRequestId}")]
        public async Task<IActionResult> DeleteWorkOrderItemPartRequest([FromRoute] long WorkOrderItemPartRequestId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Delete uses the same delete-role and restricted-type gating as the other write
            // actions.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemPartRequest) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PartRequestDeleteAsync(WorkOrderItemPartRequestId);
            // Any false result from PartRequestDeleteAsync becomes 400 carrying the biz errors. No
            // 404 is produced.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // A successful delete returns 204 with no body.
            return NoContent();//204
        }
    }//eoc
}//eons
