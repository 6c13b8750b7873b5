/*
 * Serves HTTP create, read, update and delete for work order item labor records through a
 * WorkOrderBiz obtained from GetBiz in each action. The flow matches the other item controllers: a
 * 503 while the server is closed, then a role check for AyaType.WorkOrderItemLabor, then model
 * validation, then the Labor*Async call, whose null or false result is mapped from biz.Errors to
 * an HTTP error. Unlike the expense, loan, part and other item actions, these checks test only the
 * role and read no subcontractor or restricted-type flag from the biz.
 */
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Threading.Tasks;
using Asp.Versioning;


//ITEM_LABOR
namespace AyaNova.Api.Controllers
{
    public partial class WorkOrderController : ControllerBase
    {
        // <summary>
        // Create
        // </summary>
        // <response code="201">Returns the newly created WorkOrderItemLabor</response>
        [HttpPost("items/labors")]
        public async Task<IActionResult> PostWorkOrderItemLabor([FromBody] AyaNova.Models.WorkOrderItemLabor newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Only the create role is tested. A subcontractor holding that role is allowed through
            // here, whereas the expense and part endpoints would refuse the same caller.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LaborCreateAsync(newObject);
            // A null result means LaborCreateAsync refused the object, and biz.Errors explains why
            // in the 400 body.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The WorkOrderItemLaborId key has to match the GET route parameter name so that the
            // Location header points at items/labors/{id}.
            return CreatedAtAction("GetWorkOrderItemLabor", new { WorkOrderItemLaborId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single WorkOrderItemLabor</returns>
        [HttpGet("items/labors/{WorkOrderItemLaborId}")]
        public async Task<IActionResult> GetWorkOrderItemLabor([FromRoute] long WorkOrderItemLaborId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // The read check relies on the role alone, so any caller with read-full rights for
            // labor can fetch a record.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.LaborGetAsync(WorkOrderItemLaborId, true);
            // A null from LaborGetAsync becomes 404, whatever the reason the biz returned nothing.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a WorkOrderItemLabor
        // </summary>
        // <response code="200">Updated WorkOrderItemLabor object returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/labors")]
        public async Task<IActionResult> PutWorkOrderItemLabor([FromBody] AyaNova.Models.WorkOrderItemLabor updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Validation runs before authorization here, so a malformed body gets 400 before any
            // role is checked.
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LaborPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict takes priority: one such error among several makes the
                // response 409 instead of 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete WorkOrderItemLabor
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/labors/{WorkOrderItemLaborId}")]
        public async Task<IActionResult> DeleteWorkOrderItemLabor([FromRoute] long WorkOrderItemLaborId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItemLabor)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.LaborDeleteAsync(WorkOrderItemLaborId);
            // Any false result from LaborDeleteAsync is reported as 400 carrying the biz errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // A successful delete returns 204 with no body.
            return NoContent();//204
        }
    }//eoc
}//eons
