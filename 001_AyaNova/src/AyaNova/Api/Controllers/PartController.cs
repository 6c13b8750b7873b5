/*
 * Serves the HTTP API for parts under api/v{version}/part: create, read, update and delete of a
 * part, plus endpoints for its serial numbers, per-warehouse stock levels, cost, latest inventory
 * per warehouse, earlier units of measure and an accounting list. Every action first answers 503
 * while the shared ApiServerState is not open, then checks the caller's role from
 * HttpContext.Items before doing any work. Writes and some reads go through a PartBiz built per
 * request from the database context and HttpContext. A null or false result from it means failure,
 * with the reasons collected in biz.Errors. The serial, stock-level, latest-inventory and
 * unit-of-measure reads query AyContext directly without change tracking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using Asp.Versioning;
namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// The [Authorize] attribute requires an authenticated caller for every action; the role checks
    /// inside each action then decide what that caller may do with parts.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/part")]
    [Produces("application/json")]
    [Authorize]
    public class PartController : ControllerBase
    {
        /// <summary>
        /// Database context passed to each PartBiz and queried directly by the list endpoints.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<PartController> log;
        /// <summary>
        /// Shared server state; when IsOpen is false every action returns 503 carrying its
        /// ApiErrorCode and Reason.
        /// </summary>
        private readonly ApiServerState serverState;

        public PartController(AyContext dbcontext, ILogger<PartController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        [HttpPost]
        public async Task<IActionResult> PostPart([FromBody] Part newObject, ApiVersion apiVersion)
        {
            // The open-state check comes first, so a closed server answers 503 even to callers who
            // would otherwise fail authorization or validation.
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // CreateAsync returns null on failure and leaves the reasons in biz.Errors, which
            // become a 400.
            var newItem = await biz.CreateAsync(newObject);
            if (newItem == null) return BadRequest(new ApiErrorResponse(biz.Errors));
            // Builds a 201 whose Location points at GetPart; the version value has to be supplied
            // because the route template contains v{version:apiVersion}, so id 42 under version
            // 8.0 gives api/v8.0/part/42.
            return CreatedAtAction(nameof(GetPart), new
            {
                id = newItem.Id,
                version = apiVersion.ToString()
            }, new ApiCreatedResponse(newItem));

        }

        //get
        [HttpGet("{id}")]
        public async Task<IActionResult> GetPart([FromRoute] long id)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // A null result is answered with 404 NOT_FOUND rather than an empty 200.
            var o = await biz.GetAsync(id, true);
            if (o == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(o));
        }

        //put
        [HttpPut]
        public async Task<IActionResult> PutPart([FromBody] Part updatedObject)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            var o = await biz.PutAsync(updatedObject);
            if (o == null)
            {
                // A concurrency conflict is reported as 409 so the client can tell a stale edit
                // apart from other failures, which get 400; both carry the full error list.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the new Concurrency value is sent back, which the client keeps to send with its
            // next update of the same part.
            return Ok(ApiOkResponse.Response(new { Concurrency = o.Concurrency }));

        }


        //delete
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeletePart([FromRoute] long id)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            // DeleteAsync returns false on failure and the errors go back as 400; success answers
            // 204 with no body.
            if (!await biz.DeleteAsync(id))
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }

        //############################################

        #region Custom Controller Methods
        [HttpGet("serials/{id}")]
        public async Task<IActionResult> GetPartSerials([FromRoute] long id)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            // No PartBiz is created here, so the role is checked against AyaType.Part directly.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Part)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // Projects to the serial strings only, sorted ascending; an id with no serial rows
            // yields an empty list with 200 rather than 404.
            var l = await ct.PartSerial
                .AsNoTracking()
                .Where(z => z.PartId == id)
                .OrderBy(z => z.Serial)
                .Select(z => z.Serial)
            .ToListAsync();
            return Ok(ApiOkResponse.Response(l));
        }


        [HttpPut("serials/{id}")]
        public async Task<IActionResult> PutPartSerials([FromRoute] long id, [FromBody] List<string> serials)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            // PutSerialsAsync returns null on failure, split into 409 or 400 as in PutPart; on
            // success its returned list is sent back to the caller.
            var l = await biz.PutSerialsAsync(id, serials);
            if (l == null)
            {
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            return Ok(ApiOkResponse.Response(l));
        }

        [HttpGet("stock-levels/{id}")]
        public async Task<IActionResult> GetPartStockLevels([FromRoute] long id)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Part)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // Rows are ordered by warehouse id. Each row then gets PartWarehouseDisplay from a
            // separate name lookup. If no warehouse matches the id, FirstOrDefaultAsync leaves
            // that name null.
            var l = await ct.PartStockLevel
            .AsNoTracking()
            .Where(z => z.PartId == id)
            .OrderBy(z => z.PartWarehouseId)
            .ToListAsync();

            //fixup warehouse name display
            foreach (var ps in l)
                ps.PartWarehouseDisplay = await ct.PartWarehouse
                                            .AsNoTracking()
                                            .Where(z => z.Id == ps.PartWarehouseId)
                                            .Select(z => z.Name)
                                            .FirstOrDefaultAsync();

            return Ok(ApiOkResponse.Response(l));

        }

        [HttpPut("stock-levels/{id}")]
        public async Task<IActionResult> PutPartStockLevels([FromRoute] long id, [FromBody] List<PartStockLevel> partStockLevels)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            // A null result from PutStockLevelsAsync signals failure and gets the same
            // 409-versus-400 split as PutPart.
            var l = await biz.PutStockLevelsAsync(id, partStockLevels);
            if (l == null)
            {
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            return Ok(ApiOkResponse.Response(l));
        }


        /// <summary>
        /// The body is a bare JSON number bound to newCost, such as 12.50, rather than an object.
        /// </summary>
        [HttpPut("part-cost/{id}")]
        public async Task<IActionResult> PutPartCost([FromRoute] long id, [FromBody] decimal newCost)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            // PutPartCostAsync reports success as a bool instead of returning data, so success
            // answers 204 with no body.
            var l = await biz.PutPartCostAsync(id, newCost);
            if (!l)
            {
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            return NoContent();
        }

        [HttpGet("latest-inventory/{partId}")]
        public async Task<IActionResult> GetLatestInventory([FromRoute] long partId)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            // The role is checked against PartInventory rather than Part, because the rows
            // returned are inventory entries.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PartInventory)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));


            //Get warehouses and iterate listing part inventories, adding last one's found only

            var pw = await ct.PartWarehouse.AsNoTracking().ToListAsync();
            List<PartInventory> ret = new List<PartInventory>();
            // For each warehouse, the newest inventory entry for this part by EntryDate is taken.
            // Warehouses with no entries for the part are skipped, so three warehouses with
            // entries in only two give two items. The warehouse query has no ordering, so items
            // follow the order in which the database returns warehouses.
            foreach (var w in pw)
            {
                var lpi = await ct.PartInventory.AsNoTracking().OrderByDescending(m => m.EntryDate).FirstOrDefaultAsync(m => m.PartId == partId && m.PartWarehouseId == w.Id);
                if (lpi != null)
                    ret.Add(lpi);
            }

            return Ok(ApiOkResponse.Response(ret));
        }



        [HttpGet("prior-unit-of-measure-list")]
        public async Task<IActionResult> GetPriorUnitsOfMeausre()
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            // Unlike most other reads, this action takes no parameters and does not check
            // ModelState.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Part)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            // Collects each distinct non-null unit of measure already stored on any part, sorted
            // ascending; when no part has one, the result is an empty list with 200.
            var l = await ct.Part.AsNoTracking()
                .Select(x => x.UnitOfMeasure)
                .Where(x => x != null)
                .Distinct()
                .OrderBy(x => x)
                .ToListAsync();
            if (l == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(l));
        }




        [HttpGet("accounting-list")]
        public async Task<IActionResult> GetAccountingList()
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            PartBiz biz = PartBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // The list's contents come entirely from PartBiz.GetNameIdActiveChargeCostItemsAsync;
            // this action adds only the open-state, read-role and model-state checks.
            var l = await biz.GetNameIdActiveChargeCostItemsAsync();
            if (l == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(l));
        }

        #endregion //Custom Controller Methods

        //############################################
    }//eoc
}//eons
