using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItem</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items")]
        public async Task<IActionResult> PostPMItem([FromBody] AyaNova.Models.PMItem newObject, ApiVersion apiVersion)
        {
            // Item actions share the schedule's business object but check roles against the item's
            // own type.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot create items even when they hold the create role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ItemCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The anonymous property PMItemId must match GetPMItem's route parameter name, or link
            // generation fails.
            return CreatedAtAction("GetPMItem", new { PMItemId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItem</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/{PMItemId}")]
        public async Task<IActionResult> GetPMItem([FromRoute] long PMItemId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users get 403 here, not a reduced view.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through. A null result is reported as 404.
            var result = await biz.ItemGetAsync(PMItemId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItem
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>New concurrency token</returns>
        // <response code="200">New concurrency token returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/")]
        public async Task<IActionResult> PutPMItem([FromBody] AyaNova.Models.PMItem updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Model state is validated before the business object is built in this update.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // The modify role alone is not enough; restricted users are refused.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ItemPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and every other refusal 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the new concurrency token is returned, not the whole item. The client must keep
            // it for its next update.
            return Ok(ApiOkResponse.Response(new { concurrency = result.Concurrency }));
        }

        // <summary>
        // Delete PMItem
        // </summary>
        // <param name="PMItemId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/{PMItemId}")]
        public async Task<IActionResult> DeletePMItem([FromRoute] long PMItemId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot delete items whatever their roles.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means the business layer refused the delete; its errors go back as 400.
            var result = await biz.ItemDeleteAsync(PMItemId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
