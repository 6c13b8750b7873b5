/*
 * Handles the work order header, its status entries and its items over HTTP. Each action first
 * answers 503 when the server is not open, then builds a WorkOrderBiz from the request context.
 * Header create and update accept a header only: any items in the body fail the request with 400
 * INVALID_OPERATION. Besides role checks, restricted users are refused on header update and delete
 * and on every item route, and subcontractors are refused on status creation. A work order number
 * maps to its id through a direct query on Serial. Failures are read from biz.Errors, and on
 * updates a concurrency conflict is answered 409.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using System.Linq;
using System.Threading.Tasks;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{
    // <summary>
    // Work order: header, states and items; the items' descendants are in the WorkOrderControllerItem*.cs partials
    // </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/work-order")]
    [Produces("application/json")]
    [Authorize]
    public partial class WorkOrderController : ControllerBase
    {
        /// <summary>
        /// Per-request EF context, passed to WorkOrderBiz and also queried directly by the number
        /// lookup.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<WorkOrderController> log;
        private readonly ApiServerState serverState;

        public WorkOrderController(AyContext dbcontext, ILogger<WorkOrderController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext; log = logger; serverState = apiServerState;
        }

        // <summary>
        // Create work order header (descendants are posted separately)
        // </summary>
        // <response code="201">Returns the newly created work order</response>
        [HttpPost()]
        public async Task<IActionResult> PostWorkOrder([FromBody] WorkOrder newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // The biz is built before the role check because the check reads biz.BizType.
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // Items are refused before the biz is called; a header sent with even one valid item
            // still gets 400 INVALID_OPERATION.
            if (newObject.Items.Count > 0)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order POST route accepts header only; POST Work order descendants separately"));

            var result = await biz.WorkOrderCreateAsync(newObject, true);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The 201 reply points at GetWorkOrder by action name, with the new id and the
            // request's API version.
            return CreatedAtAction("GetWorkOrder", new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single work order with its descendants</returns>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetWorkOrder([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Reading needs only full read rights; unlike header update and delete, restricted
            // users are not refused here.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.WorkOrderGetAsync(id, true, true, false);
            // No work order with that id gives 404 with NOT_FOUND.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE a work order header
        // </summary>
        // <response code="200">Updated work order returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut]
        public async Task<IActionResult> PutWorkOrder([FromBody] WorkOrder updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // Update checks the model first, then the header-only rule, then rights, so a body
            // with items is answered 400 even for a caller who would get 403.
            if (updatedObject.Items.Count > 0)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order PUT route accepts header only; PUT Work order descendants separately"));

            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Modify rights alone are not enough: a restricted user type gets 403 even when it has
            // them.
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.WorkOrderPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict in the errors is answered 409; any other failure is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Unlike item update, the whole updated header is returned rather than just the
            // concurrency token.
            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Delete work order and all its descendants
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteWorkOrder([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Delete rights are checked against AyaType.WorkOrder directly, and restricted users
            // are refused even when they hold them.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrder) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false result from WorkOrderDeleteAsync becomes 400 with biz.Errors.
            var result = await biz.WorkOrderDeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }

        // <summary>
        // Get work order ID from supplied number
        // </summary>
        // <response code="200">Object found</response>
        // <response code="404">Not found</response>
        [HttpGet("id-from-number/{number}")]
        public async Task<IActionResult> GetWorkOrderIdFromNumber([FromRoute] long number)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // This lookup needs no biz: rights are checked on AyaType.WorkOrder and the database
            // is queried directly.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrder)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // Serial holds the work order number; SingleOrDefaultAsync yields 0 when no row
            // matches and throws if more than one does.
            var id = await ct.WorkOrder.AsNoTracking().Where(z => z.Serial == number).Select(z => z.Id).SingleOrDefaultAsync();
            // An id of 0 is read as no match, so a number with no work order is answered 404.
            if (id == 0)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(id));
        }

        // <summary>
        // Add state (status change); the status's roles, locked and completed flags are checked by WorkOrderBiz
        // </summary>
        // <response code="201">Created</response>
        [HttpPost("states")]
        public async Task<IActionResult> PostWorkOrderState([FromBody] WorkOrderState newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // The biz supplies both the business type for the create-rights check and the
            // subcontractor flags tested with it.
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Subcontractors never set a work order status
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // StateCreateAsync returns null when it refuses the status change, and that refusal is
            // answered 400 with biz.Errors.
            var result = await biz.StateCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route value is named WorkOrderStateId to match GetWorkOrderState's parameter, so
            // the Location link resolves.
            return CreatedAtAction("GetWorkOrderState", new { WorkOrderStateId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single work order state</returns>
        [HttpGet("states/{WorkOrderStateId}")]
        public async Task<IActionResult> GetWorkOrderState([FromRoute] long WorkOrderStateId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Reading a state needs only full read rights on the work order type; restricted users
            // are not refused here.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.StateGetAsync(WorkOrderStateId, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // Create an item
        // </summary>
        // <response code="201">Returns the newly created item</response>
        [HttpPost("items")]
        public async Task<IActionResult> PostWorkOrderItem([FromBody] WorkOrderItem newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Item routes check rights on AyaType.WorkOrderItem rather than the work order type,
            // and refuse restricted users in every case.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.WorkOrderItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ItemCreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route value is named WorkOrderItemId to match GetWorkOrderItem's parameter, so
            // the Location link resolves.
            return CreatedAtAction("GetWorkOrderItem", new { WorkOrderItemId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        // <returns>A single work order item</returns>
        [HttpGet("items/{WorkOrderItemId}")]
        public async Task<IActionResult> GetWorkOrderItem([FromRoute] long WorkOrderItemId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.WorkOrderItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var result = await biz.ItemGetAsync(WorkOrderItemId, true);
            // No item with that id gives 404 with NOT_FOUND.
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }

        // <summary>
        // UPDATE an item
        // </summary>
        // <response code="200">New concurrency token returned</response>
        // <response code="409">Concurrency conflict</response>
        [HttpPut("items/")]
        public async Task<IActionResult> PutWorkOrderItem([FromBody] WorkOrderItem updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Both modify rights on WorkOrderItem and a non-restricted user type are needed to
            // update an item.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ItemPutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict in the errors is answered 409; any other failure from
                // ItemPutAsync is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the new token comes back, under a lower-case concurrency property, unlike
            // header update, which returns the whole object.
            return Ok(ApiOkResponse.Response(new { concurrency = result.Concurrency }));
        }

        // <summary>
        // Delete an item and its descendants
        // </summary>
        // <response code="204">Object deleted</response>
        [HttpDelete("items/{WorkOrderItemId}")]
        public async Task<IActionResult> DeleteWorkOrderItem([FromRoute] long WorkOrderItemId)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
            // Deleting an item needs delete rights on WorkOrderItem, and restricted users are
            // refused even when they hold them.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.WorkOrderItem) || biz.UserIsRestrictedType) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var result = await biz.ItemDeleteAsync(WorkOrderItemId);
            // A false result from ItemDeleteAsync becomes 400 with biz.Errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();//204
        }
    }//eoc
}//eons
