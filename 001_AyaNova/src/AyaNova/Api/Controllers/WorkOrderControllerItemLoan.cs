/*
 * Serves HTTP create, read, update and delete for work order item loans, with each action
 * delegating to a WorkOrderBiz from GetBiz after checking server state, role and model. The write
 * actions (create, update and delete) refuse any user for whom biz.UserIsRestrictedType is set.
 * The read action refuses only users flagged UserIsSubContractorRestricted. Biz failures come back
 * as null or false, and the action translates biz.Errors into 400, 404 or 409.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_LOAN
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemLoan</response>
        [HttpPost("items/loans")]
        public async Task<IActionResult> PostWorkOrderItemLoan([FromBody] AyaNova.Models.WorkOrderItemLoan newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // For writes the single UserIsRestrictedType flag is tested rather than the two
            // subcontractor flags used by the expense endpoints.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LoanCreateAsync(newObject);
            // A null result means LoanCreateAsync rejected the loan, and the errors it recorded
            // are returned as 400.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route values must use the name WorkOrderItemLoanId so the link to
            // GetWorkOrderItemLoan binds. apiVersion supplies the version segment.
            return CreatedAtAction("GetWorkOrderItemLoan", new { WorkOrderItemLoanId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemLoan</returns>
        [HttpGet("items/loans/{WorkOrderItemLoanId}")]
        public async Task<IActionResult> GetWorkOrderItemLoan([FromRoute] long WorkOrderItemLoanId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Reading is gated more loosely than writing: only UserIsSubContractorRestricted is
            // refused here, and UserIsRestrictedType is not consulted.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemLoan) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LoanGetAsync(WorkOrderItemLoanId, true);
            // A null from LoanGetAsync becomes 404. The true argument is passed through as is.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemLoan
        // </summary>
        // <response code="200">Updated WorkOrderItemLoan object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/loans")]
        public async Task<IActionResult> PutWorkOrderItemLoan([FromBody] AyaNova.Models.WorkOrderItemLoan updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Unlike create, validation precedes authorization in update, so an invalid body
            // returns 400 before any role is checked.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Updates use the same restricted-type refusal as create and delete.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LoanPutAsync(updatedObject);
            if (result == null)
            {
                // If any error has code CONCURRENCY_CONFLICT, the response is 409 and carries
                // every error, not just the conflict.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemLoan
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/loans/{WorkOrderItemLoanId}")]
        public async Task<IActionResult> DeleteWorkOrderItemLoan([FromRoute] long WorkOrderItemLoanId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LoanDeleteAsync(WorkOrderItemLoanId);
            // A false result from LoanDeleteAsync becomes 400 with the biz errors. No 404 is
            // produced here.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
