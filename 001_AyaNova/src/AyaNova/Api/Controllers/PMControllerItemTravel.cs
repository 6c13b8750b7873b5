using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_TRAVEL
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemTravel</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/travels")]
        public async Task<IActionResult> PostPMItemTravel([FromBody] AyaNova.Models.PMItemTravel newObject, ApiVersion apiVersion)
        {
            // Travel, like labor, has no user-type exclusion at any verb; only the PMItemTravel
            // roles apply.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only the create role is checked.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.TravelCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemTravelId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemTravel", new { PMItemTravelId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemTravel</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/travels/{PMItemTravelId}")]
        public async Task<IActionResult> GetPMItemTravel([FromRoute] long PMItemTravelId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Only the read role is checked for travel.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.TravelGetAsync(PMItemTravelId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemTravel
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemTravel object</returns>
        // <response code="200">Updated PMItemTravel object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/travels")]
        public async Task<IActionResult> PutPMItemTravel([FromBody] AyaNova.Models.PMItemTravel updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // The modify role alone decides.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.TravelPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated travel record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemTravel
        // </summary>
        // <param name="PMItemTravelId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/travels/{PMItemTravelId}")]
        public async Task<IActionResult> DeletePMItemTravel([FromRoute] long PMItemTravelId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // The delete role alone decides for travel.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused, with the errors in biz.Errors.
            var result = await biz.TravelDeleteAsync(PMItemTravelId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
