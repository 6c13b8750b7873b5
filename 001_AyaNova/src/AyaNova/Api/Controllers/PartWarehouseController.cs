/*
 * Exposes create, read, update and delete HTTP endpoints for part warehouse records and hands all
 * persistence and validation to PartWarehouseBiz. Each action runs the same gates. It returns 503
 * while the shared server state is not open, builds a biz object from the database context and the
 * current HttpContext, checks the caller's role for that operation against biz.BizType, and checks
 * model binding. Biz methods report failure by returning null or false and leave the reasons in
 * biz.Errors. The actions turn these into 400 responses, or 409 for a concurrency conflict on
 * update.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.PickList;

namespace AyaNova.Api.Controllers
{
	//////////////////////////////////////////////////////////////
	//
	// PartWarehouse
	//
	[ApiController]
	[ApiVersion("8.0")]   //ONLY API VERSIONS HERE, bug in swashbuckl
	[Route("api/v{version:apiVersion}/part-warehouse")]
	[Produces("application/json")]
	[Authorize]
	public class PartWarehouseController : ControllerBase
	{
	    /// <summary>
	    /// Database context injected per request and handed to each biz object; the controller
	    /// itself runs no queries with it.
	    /// </summary>
	    private readonly AyContext ct;
	    private readonly ILogger<PartWarehouseController> log;
        /// <summary>
        /// Shared server state, checked first in every action so that no biz work or role check
        /// happens while the API is not open.
        /// </summary>
        private readonly ControllerHelpers.ApiServerState serverState;

	    public PartWarehouseController(AyContext dbcontext, ILogger<PartWarehouseController> logger, ControllerHelpers.ApiServerState apiServerState)
	    {
	        ct = dbcontext;
	        log = logger;
            serverState = apiServerState;
	    }

	    [HttpPost]
	    public async Task<IActionResult> PostPartWarehouse([FromBody] PartWarehouse newObject, ApiVersion apiVersion)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        // The biz object is built before the role check because the role is looked up by its
	        // BizType.
	        PartWarehouseBiz biz = PartWarehouseBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        // A null result means creation failed, and biz.Errors holds the reasons.
	        PartWarehouse o = await biz.CreateAsync(newObject);
	        if (o == null)
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        // Returns 201 with a location pointing at GetPartWarehouse for the new id. The
	        // request's API version is included so the generated route fills the versioned route
	        // template.
	        return CreatedAtAction(nameof(GetPartWarehouse), new { id = o.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(o));
	    }

	    [HttpGet("{id}")]
	    public async Task<IActionResult> GetPartWarehouse([FromRoute] long id)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        PartWarehouseBiz biz = PartWarehouseBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        PartWarehouse o = await biz.GetAsync(id, true);
	        if (o == null)
	            return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));
	        return Ok(ApiOkResponse.Response(o));
	    }

	    [HttpPut]
	    public async Task<IActionResult> PutPartWarehouse([FromBody] PartWarehouse updatedObject)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        // Model validity is checked before the biz is built, unlike in create and read, so a
	        // malformed body yields 400 even for a caller who lacks modify rights.
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        PartWarehouseBiz biz = PartWarehouseBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        PartWarehouse o = await biz.PutAsync(updatedObject);
	        if (o == null)
	        {
	            // A stale concurrency value is told apart from other validation failures so the
	            // client gets 409 and can reload, rather than 400 for bad input.
	            if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
	                return StatusCode(409, new ApiErrorResponse(biz.Errors));
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        }
	        // Only the new concurrency value is returned, and the client must send it with its
	        // next update of this record.
	        return Ok(ApiOkResponse.Response(new { concurrency = o.Concurrency }));
	    }

	    [HttpDelete("{id}")]
	    public async Task<IActionResult> DeletePartWarehouse([FromRoute] long id)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        PartWarehouseBiz biz = PartWarehouseBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        // DeleteAsync returns false when it refuses, and its reasons come back as 400; success
	        // is 204 with no body.
	        if (!await biz.DeleteAsync(id))
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        return NoContent();
	    }

	}//eoc

}//eons
