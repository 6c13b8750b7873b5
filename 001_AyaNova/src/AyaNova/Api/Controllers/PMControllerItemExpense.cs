using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_EXPENSE
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemExpense</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/expenses")]
        public async Task<IActionResult> PostPMItemExpense([FromBody] AyaNova.Models.PMItemExpense newObject, ApiVersion apiVersion)
        {
            // Expenses are barred from subcontractors of both kinds at every verb.
            // UserIsRestrictedType is not consulted here.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Both subcontractor flags are checked in addition to the create role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ExpenseCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemExpenseId must match the GET route parameter name for the Location header.
            return CreatedAtAction("GetPMItemExpense", new { PMItemExpenseId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemExpense</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/expenses/{PMItemExpenseId}")]
        public async Task<IActionResult> GetPMItemExpense([FromRoute] long PMItemExpenseId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Subcontractors, full or restricted, cannot read expenses even with the read role.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.ExpenseGetAsync(PMItemExpenseId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemExpense
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemExpense object</returns>
        // <response code="200">Updated PMItemExpense object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/expenses")]
        public async Task<IActionResult> PutPMItemExpense([FromBody] AyaNova.Models.PMItemExpense updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // Same subcontractor exclusion as the create and read actions.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ExpensePutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict gives 409; all other failures give 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated expense is returned, not only the token as the item route does.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemExpense
        // </summary>
        // <param name="PMItemExpenseId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/expenses/{PMItemExpenseId}")]
        public async Task<IActionResult> DeletePMItemExpense([FromRoute] long PMItemExpenseId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Subcontractors are also refused on delete.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused, with the reasons in biz.Errors.
            var result = await biz.ExpenseDeleteAsync(PMItemExpenseId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
