using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_UNIT
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemUnit</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/units")]
        public async Task<IActionResult> PostPMItemUnit([FromBody] AyaNova.Models.PMItemUnit newObject, ApiVersion apiVersion)
        {
            // Units follow the loan and part pattern: restricted users are blocked on writes, and
            // only restricted subcontractors on reads.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot create units.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.UnitCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemUnitId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemUnit", new { PMItemUnitId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemUnit</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/units/{PMItemUnitId}")]
        public async Task<IActionResult> GetPMItemUnit([FromRoute] long PMItemUnitId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are refused read access.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemUnit) || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.UnitGetAsync(PMItemUnitId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemUnit
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemUnit object</returns>
        // <response code="200">Updated PMItemUnit object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/units")]
        public async Task<IActionResult> PutPMItemUnit([FromBody] AyaNova.Models.PMItemUnit updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // Restricted users are refused on update.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.UnitPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and other refusals 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated unit is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemUnit
        // </summary>
        // <param name="PMItemUnitId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/units/{PMItemUnitId}")]
        public async Task<IActionResult> DeletePMItemUnit([FromRoute] long PMItemUnitId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot delete units.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemUnit) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused; the errors are returned as 400.
            var result = await biz.UnitDeleteAsync(PMItemUnitId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
