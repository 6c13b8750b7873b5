using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Biz;
using System;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_SCHEDULED_USER
namespace AyaNova.Api.Controllers
{
    public partial class PMController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <param name="newObject"></param>
        // <returns>A newly created PMItemScheduledUser</returns>
        // <response code="201">Returns the newly created item</response>
        // <response code="400">If the item is null</response>       
        [HttpPost("items/scheduled-users")]
        public async Task<IActionResult> PostPMItemScheduledUser([FromBody] AyaNova.Models.PMItemScheduledUser newObject, ApiVersion apiVersion)
        {
            // Scheduled users block restricted users on writes, but reads need only the role.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot create scheduled-user records.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.PMItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ScheduledUserCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // PMItemScheduledUserId must match the GET route parameter name.
            return CreatedAtAction("GetPMItemScheduledUser", new { PMItemScheduledUserId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));

        }

        // <returns>A single item of type PMItemScheduledUser</returns>
        // <response code="200">Returns the item requested if user has full read roles, restricted users will not receive the field based rule set for this type</response>

        [HttpGet("items/scheduled-users/{PMItemScheduledUserId}")]
        public async Task<IActionResult> GetPMItemScheduledUser([FromRoute] long PMItemScheduledUserId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = PMBiz.GetBiz(ct, HttpContext);
            //Full or Restricted will do we don't check
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PMItemScheduledUser)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The flag is passed straight through; null becomes 404.
            var result = await biz.ScheduledUserGetAsync(PMItemScheduledUserId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a PMItemScheduledUser
        // </summary>
        // <param name="updatedObject"></param>               
        // <returns>Updated PMItemScheduledUser object</returns>
        // <response code="200">Updated PMItemScheduledUser object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/scheduled-users")]
        public async Task<IActionResult> PutPMItemScheduledUser([FromBody] AyaNova.Models.PMItemScheduledUser updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The model is validated before the business object is built.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);


            // Restricted users are refused on update.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.PMItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ScheduledUserPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict becomes 409 and other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The whole updated record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete PMItemScheduledUser
        // </summary>
        // <param name="PMItemScheduledUserId"></param>
        // <returns>No content</returns>
        // <response code="204">Object deleted</response>
        // <response code="400">[error code 2][non-field general or limit error]</response>
        // <response code="400">[error code 3][field specific error][ErrorFieldId required]</response>
        // <response code="400">[error code 4][multiple field specific error][ErrorFieldId required]</response>
        [HttpDelete("items/scheduled-users/{PMItemScheduledUserId}")]
        public async Task<IActionResult> DeletePMItemScheduledUser([FromRoute] long PMItemScheduledUserId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = PMBiz.GetBiz(ct, HttpContext);
            // Restricted users cannot delete scheduled-user records.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.PMItemScheduledUser) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // False means refused; the reasons are returned as 400.
            var result = await biz.ScheduledUserDeleteAsync(PMItemScheduledUserId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
