using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_LABOR
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemLabor</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/labors")]
        public async Task<IActionResult> PostPMItemLabor([FromBody] AyaNova.Models.PMItemLabor newObject, ApiVersion apiVersion)
        {
            // Labor has no restricted-user or subcontractor exclusion at any verb; only the roles
            // for PMItemLabor apply.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only the create role is checked; restricted users with that role may create labor.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LaborCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemLaborId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemLabor", new { PMItemLaborId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemLabor</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/labors/{PMItemLaborId}")]
        public async Task<IActionResult> GetPMItemLabor([FromRoute] long PMItemLaborId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            //Full or Restricted will do we don't check
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; a null result becomes 404.
            var result = await biz.LaborGetAsync(PMItemLaborId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemLabor
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemLabor object</returns>
        // <response code="200">Updated PMItemLabor object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/labors")]
        public async Task<IActionResult> PutPMItemLabor([FromBody] AyaNova.Models.PMItemLabor updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // The modify role alone decides; no user-type check follows.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LaborPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and any other refusal 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated labor record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemLabor
        // </summary>
        // <param name="PMItemLaborId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/labors/{PMItemLaborId}")]
        public async Task<IActionResult> DeletePMItemLabor([FromRoute] long PMItemLaborId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // The delete role alone decides for labor.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means the delete was refused; the errors are returned.
            var result = await biz.LaborDeleteAsync(PMItemLaborId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
