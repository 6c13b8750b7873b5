using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_LOAN
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemLoan</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/loans")]
        public async Task<IActionResult> PostPMItemLoan([FromBody] AyaNova.Models.PMItemLoan newObject, ApiVersion apiVersion)
        {
            // Loans block restricted users on create, update and delete. Read blocks only
            // restricted subcontractors.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot create loans even with the role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LoanCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemLoanId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemLoan", new { PMItemLoanId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemLoan</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/loans/{PMItemLoanId}")]
        public async Task<IActionResult> GetPMItemLoan([FromRoute] long PMItemLoanId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are excluded from reading. Full subcontractors with
            // the read role pass.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemLoan) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.LoanGetAsync(PMItemLoanId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemLoan
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemLoan object</returns>
        // <response code="200">Updated PMItemLoan object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/loans")]
        public async Task<IActionResult> PutPMItemLoan([FromBody] AyaNova.Models.PMItemLoan updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // Restricted users are refused on update.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LoanPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated loan is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemLoan
        // </summary>
        // <param name="PMItemLoanId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/loans/{PMItemLoanId}")]
        public async Task<IActionResult> DeletePMItemLoan([FromRoute] long PMItemLoanId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot delete loans.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemLoan) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused; the reasons are in biz.Errors.
            var result = await biz.LoanDeleteAsync(PMItemLoanId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
