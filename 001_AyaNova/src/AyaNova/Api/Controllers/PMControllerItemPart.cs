using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_PART
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemPart</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/parts")]
        public async Task<IActionResult> PostPMItemPart([FromBody] AyaNova.Models.PMItemPart newObject, ApiVersion apiVersion)
        {
            // Parts follow the loan pattern: restricted users are blocked on writes, and only
            // restricted subcontractors on reads.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot create parts. Note the business method here is
            // CreatePartAsync, not the Noun-first naming used elsewhere.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.CreatePartAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemPartId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemPart", new { PMItemPartId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemPart</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/parts/{PMItemPartId}")]
        public async Task<IActionResult> GetPMItemPart([FromRoute] long PMItemPartId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are refused read access.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemPart) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.PartGetAsync(PMItemPartId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemPart
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemPart object</returns>
        // <response code="200">Updated PMItemPart object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/parts")]
        public async Task<IActionResult> PutPMItemPart([FromBody] AyaNova.Models.PMItemPart updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // Restricted users are refused on update.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.PartPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409; other failures become 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated part is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemPart
        // </summary>
        // <param name="PMItemPartId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/parts/{PMItemPartId}")]
        public async Task<IActionResult> DeletePMItemPart([FromRoute] long PMItemPartId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot delete parts.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemPart) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused; the errors are in biz.Errors.
            var result = await biz.PartDeleteAsync(PMItemPartId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
