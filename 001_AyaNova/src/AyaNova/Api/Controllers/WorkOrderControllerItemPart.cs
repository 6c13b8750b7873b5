/*
 * Serves HTTP create, read, update and delete for work order item parts by handing each request to
 * a WorkOrderBiz from GetBiz. Each action refuses with 503 while the server is closed, checks the
 * role for AyaType.WorkOrderItemPart and validates the model before calling the Part*Async method.
 * Write actions refuse users for whom UserIsRestrictedType is set. The read action refuses only
 * UserIsSubContractorRestricted users. A null or false biz result is mapped from biz.Errors to
 * 400, 404 or 409.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_PART
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemPart</response>
        [HttpPost("items/parts")]
        public async Task<IActionResult> PostWorkOrderItemPart([FromBody] AyaNova.Models.WorkOrderItemPart newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Both conditions must pass: the create role for parts, and UserIsRestrictedType not
            // set on the biz. Either failing gives 403.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.PartCreateAsync(newObject);
            // A null result means PartCreateAsync rejected the part, and the recorded errors are
            // returned as 400.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // WorkOrderItemPartId has to match the GET route parameter name for CreatedAtAction to
            // produce the items/parts/{id} Location header.
            return CreatedAtAction("GetWorkOrderItemPart", new { WorkOrderItemPartId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemPart</returns>
        [HttpGet("items/parts/{WorkOrderItemPartId}")]
        public async Task<IActionResult> GetWorkOrderItemPart([FromRoute] long WorkOrderItemPartId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The read check tests only UserIsSubContractorRestricted, so restricted-type checks
            // used for writes do not apply to reads.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemPart) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.PartGetAsync(WorkOrderItemPartId, true);
            // A null from PartGetAsync becomes 404. The true argument is forwarded unchanged.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemPart
        // </summary>
        // <response code="200">Updated WorkOrderItemPart object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/parts")]
        public async Task<IActionResult> PutWorkOrderItemPart([FromBody] AyaNova.Models.WorkOrderItemPart updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // In update, validation runs before the role check, so an invalid body returns 400
            // regardless of the caller's rights.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PartPutAsync(updatedObject);
            if (result == null)
            {
                // Any CONCURRENCY_CONFLICT entry promotes the failure to 409, and the full error
                // list is still returned.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemPart
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/parts/{WorkOrderItemPartId}")]
        public async Task<IActionResult> DeleteWorkOrderItemPart([FromRoute] long WorkOrderItemPartId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Delete requires the delete role and UserIsRestrictedType not set, the same gating as
            // create and update.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PartDeleteAsync(WorkOrderItemPartId);
            // A false result from PartDeleteAsync is always reported as 400 with biz.Errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
