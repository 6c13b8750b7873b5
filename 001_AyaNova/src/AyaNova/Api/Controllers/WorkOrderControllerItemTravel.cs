/*
 * Serves create, read, update and delete for travel entries on a work order item, within the
 * partial WorkOrderController. The gate sequence matches the other item endpoints: 503 while the
 * server is not open, then a WorkOrderBiz for the request, then a role check against
 * WorkOrderItemTravel, then the matching Travel method on the biz. No action here consults
 * UserIsRestrictedType, so any caller holding the relevant role passes the controller's own
 * checks. Errors recorded by the biz become the response body.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_TRAVEL
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemTravel</response>
        [HttpPost("items/travels")]
        public async Task<IActionResult> PostWorkOrderItemTravel([FromBody] AyaNova.Models.WorkOrderItemTravel newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Because the role check comes before model validation, an unauthorized caller gets
            // 403 without learning whether the body was valid.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.TravelCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // Returns 201 with the created entity wrapped in ApiCreatedResponse, and a Location
            // pointing at GetWorkOrderItemTravel through the WorkOrderItemTravelId key.
            return CreatedAtAction("GetWorkOrderItemTravel", new { WorkOrderItemTravelId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemTravel</returns>
        [HttpGet("items/travels/{WorkOrderItemTravelId}")]
        public async Task<IActionResult> GetWorkOrderItemTravel([FromRoute] long WorkOrderItemTravelId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // A null result yields 404 with a bare NOT_FOUND code and no biz errors attached.
            var result = await biz.TravelGetAsync(WorkOrderItemTravelId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemTravel
        // </summary>
        // <response code="200">Updated WorkOrderItemTravel object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/travels")]
        public async Task<IActionResult> PutWorkOrderItemTravel([FromBody] AyaNova.Models.WorkOrderItemTravel updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // The model state is validated before the biz exists, so an invalid body is rejected
            // with 400 without building a biz or checking roles.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.TravelPutAsync(updatedObject);
            if (result == null)
            {
                // If the biz recorded a CONCURRENCY_CONFLICT error the client gets 409 and can
                // reload before retrying; with no such error, for example only validation errors,
                // the reply is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Success returns the full updated object, not just its concurrency value.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemTravel
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/travels/{WorkOrderItemTravelId}")]
        public async Task<IActionResult> DeleteWorkOrderItemTravel([FromRoute] long WorkOrderItemTravelId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemTravel)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false result maps to 400 with the biz errors; there is no separate 404 path for
            // deletes.
            var result = await biz.TravelDeleteAsync(WorkOrderItemTravelId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
