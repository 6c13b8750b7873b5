/*
 * Serves HTTP create, read, update and delete for work order item outside services, each action
 * delegating to a WorkOrderBiz obtained from GetBiz. Each action returns 503 while serverState is
 * closed, tests the role for AyaType.WorkOrderItemOutsideService, validates the model, and then
 * calls the OutsideService*Async method. Create, update and delete refuse users for whom
 * UserIsRestrictedType is set. Read instead refuses users flagged as either full or restricted
 * subcontractors, which is stricter than the loan and part read checks. Null or false from the biz
 * is mapped from biz.Errors to 400, 404 or 409.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_OUTSIDESERVICE
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemOutsideService</response>
        [HttpPost("items/outside-services")]
        public async Task<IActionResult> PostWorkOrderItemOutsideService([FromBody] AyaNova.Models.WorkOrderItemOutsideService newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The biz is fetched first because UserIsRestrictedType is read from it. A set flag
            // yields 403 even with the create role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemOutsideService) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.OutsideServiceCreateAsync(newObject);
            // A null result means OutsideServiceCreateAsync refused the object, and biz.Errors is
            // returned as a 400.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route value name WorkOrderItemOutsideServiceId must match the GET route's
            // parameter for the Location header to be built. For example, id 12 gives
            // items/outside-services/12.
            return CreatedAtAction("GetWorkOrderItemOutsideService", new { WorkOrderItemOutsideServiceId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemOutsideService</returns>
        [HttpGet("items/outside-services/{WorkOrderItemOutsideServiceId}")]
        public async Task<IActionResult> GetWorkOrderItemOutsideService([FromRoute] long WorkOrderItemOutsideServiceId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Read blocks both subcontractor flags, so a user with only UserIsSubContractorFull
            // set is refused here but not on loan or part reads.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemOutsideService) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.OutsideServiceGetAsync(WorkOrderItemOutsideServiceId, true);
            // A null from OutsideServiceGetAsync is reported as 404. The true argument is passed
            // through unchanged.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemOutsideService
        // </summary>
        // <response code="200">Updated WorkOrderItemOutsideService object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/outside-services")]
        public async Task<IActionResult> PutWorkOrderItemOutsideService([FromBody] AyaNova.Models.WorkOrderItemOutsideService updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Validation comes before biz creation and authorization in update, so a malformed
            // body yields 400 even for an unauthorized caller.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemOutsideService) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.OutsideServicePutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict anywhere in the error list makes the response 409. Every
                // other failure is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemOutsideService
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/outside-services/{WorkOrderItemOutsideServiceId}")]
        public async Task<IActionResult> DeleteWorkOrderItemOutsideService([FromRoute] long WorkOrderItemOutsideServiceId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Delete uses the same restricted-type refusal as create and update.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemOutsideService) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.OutsideServiceDeleteAsync(WorkOrderItemOutsideServiceId);
            // Any false result becomes 400 with the biz errors. There is no distinct not-found
            // response.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // Success returns 204 with an empty body.
            return NoContent();//204
        }
    }//eoc
}//eons
