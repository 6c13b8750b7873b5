/*
 * Serves HTTP create, read, update and delete for work order item expenses by passing each request
 * to a WorkOrderBiz obtained from GetBiz. Each action refuses with 503 while serverState is not
 * open, checks the caller's role for AyaType.WorkOrderItemExpense, validates the bound model, and
 * then calls the matching Expense*Async method. The biz signals failure by returning null or false
 * and filling its Errors list, which the actions turn into 400, 404 or 409 responses. All four
 * actions also refuse callers flagged as full or restricted subcontractors.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_EXPENSE
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemExpense</response>
        [HttpPost("items/expenses")]
        public async Task<IActionResult> PostWorkOrderItemExpense([FromBody] AyaNova.Models.WorkOrderItemExpense newObject, ApiVersion apiVersion)
        {
            // This runs first, so no biz is built and no data is touched while the server is
            // closed. The error code and reason are taken from serverState.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The biz has to exist before this check because the subcontractor flags are read from
            // it. Either flag yields 403 even when the role check passes.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            // In create and read, validation comes after authorization, so a caller without rights
            // gets 403 rather than 400 for a malformed body.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ExpenseCreateAsync(newObject);
            // A null result means the biz rejected the object, and its whole Errors list is
            // returned as a 400.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route value name WorkOrderItemExpenseId must match the GET route parameter for
            // the Location header to resolve. For example, new id 57 gives items/expenses/57.
            return CreatedAtAction("GetWorkOrderItemExpense", new { WorkOrderItemExpenseId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemExpense</returns>
        [HttpGet("items/expenses/{WorkOrderItemExpenseId}")]
        public async Task<IActionResult> GetWorkOrderItemExpense([FromRoute] long WorkOrderItemExpenseId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ExpenseGetAsync(WorkOrderItemExpenseId, true);
            // A null from ExpenseGetAsync becomes 404. The true argument is passed through
            // unchanged.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemExpense
        // </summary>
        // <response code="200">Updated WorkOrderItemExpense object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/expenses")]
        public async Task<IActionResult> PutWorkOrderItemExpense([FromBody] AyaNova.Models.WorkOrderItemExpense updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // In update and delete, validation runs before the biz is fetched and before
            // authorization, so an invalid body returns 400 even to a caller lacking the modify
            // role.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ExpensePutAsync(updatedObject);
            if (result == null)
            {
                // If any entry in Errors is a concurrency conflict, the response becomes 409 and
                // carries every error. Any other failure, such as a validation error alone, stays
                // 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemExpense
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/expenses/{WorkOrderItemExpenseId}")]
        public async Task<IActionResult> DeleteWorkOrderItemExpense([FromRoute] long WorkOrderItemExpenseId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ExpenseDeleteAsync(WorkOrderItemExpenseId);
            // Every false result is reported as 400 with the biz errors. There is no separate 404
            // path here.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
