/*
 * Serves authenticated JSON endpoints under the versioned part-assembly route to create, read,
 * save and delete part assemblies. Every action checks first that the server is open (503). It
 * then builds a PartAssemblyBiz for the request, checks the caller's role against its BizType
 * (403) and validates the model state (400), with the order of the last two differing by action.
 * Persistence and business rules are left to the biz object. A null or false result becomes an
 * error response built from biz.Errors, and an update that fails on a concurrency conflict becomes
 * 409.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using AyaNova.Biz;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Util;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using AyaNova.Models;
using Asp.Versioning;
using static AyaNova.Api.ControllerHelpers.HttpContextHelpers;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Api.Controllers
{
	[ApiController]
	[ApiVersion("8.0")]
	[Route("api/v{version:apiVersion}/part-assembly")]
	[Produces("application/json")]
	[Authorize]
	public class PartAssemblyController : ControllerBase
	{
		/// <summary>
		/// Per-request database context, passed to PartAssemblyBiz in every action.
		/// </summary>
		private readonly AyContext ct;
		private readonly ILogger<PartAssemblyController> log;
		private readonly ApiServerState serverState;
		public PartAssemblyController(AyContext dbcontext, ILogger<PartAssemblyController> logger, ApiServerState apiServerState)
		{
			ct = dbcontext;
			log = logger;
			serverState = apiServerState;
		}


		/// <summary>
		/// Create a PartAssembly
		/// </summary>
		/// <param name="newObject"></param>
		/// <returns></returns>
		[HttpPost]
		public async Task<IActionResult> PostPartAssembly([FromBody] PartAssembly newObject, ApiVersion apiVersion)
		{
			// Closed-server check comes before anything else, so no role lookup or query runs
			// while the server is closed.
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			
			PartAssemblyBiz biz = PartAssemblyBiz.GetBiz(ct, HttpContext);
			// Create permission is judged by the biz type, and it is checked before the body is
			// validated.
			if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			PartAssembly dbObject = await biz.CreateAsync(newObject);
			// A null result means CreateAsync rejected the object, and biz.Errors explains why.
			if (dbObject == null) return BadRequest(new ApiErrorResponse(biz.Errors));

			// The Location header points at GetPartAssembly with the new id and the API version,
			// which the route template needs.
			return CreatedAtAction(nameof(GetPartAssembly), new { id = dbObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(dbObject));
		}//eoa


		/// <summary>
		/// Get the PartAssembly with language strings
		/// </summary> 
		/// <param name="id"></param>
		/// <returns></returns>
		[HttpGet("{id}")]
		public async Task<IActionResult> GetPartAssembly([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			
			PartAssemblyBiz biz = PartAssemblyBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			PartAssembly dbObject = await biz.GetAsync(id, true, true);
			// A null from GetAsync is reported as 404.
			if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

			return Ok(ApiOkResponse.Response(dbObject));
		}//eoa


		/// <summary>
		/// Save a PartAssembly
		/// </summary>
		/// <param name="updatedObject"></param>
		/// <returns></returns>
		[HttpPut]
		public async Task<IActionResult> PutPartAssembly([FromBody] PartAssembly updatedObject)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			// Put validates the body before building the biz object and checking the modify role.
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			PartAssemblyBiz biz = PartAssemblyBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

			var dbObject = await biz.PutAsync(updatedObject);
			if (dbObject == null)
			{
				// A concurrency conflict in the errors becomes 409, and every other failure stays
				// 400.
				if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
					return StatusCode(409, new ApiErrorResponse(biz.Errors));
				return BadRequest(new ApiErrorResponse(biz.Errors));
			}

			// The response carries only the new concurrency value, not the saved object.
			return Ok(ApiOkResponse.Response(new ConCurrencyInfo(dbObject.Concurrency)));
		}//eoa


		/// <summary>
		/// Delete a PartAssembly
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[HttpDelete("{id}")]
		public async Task<IActionResult> DeletePartAssembly([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
			PartAssemblyBiz biz = PartAssemblyBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

			var success = await biz.DeleteAsync(id);
			// A false result from DeleteAsync returns 400 with the biz errors, and success returns
			// 204 with no body.
			if (!success) return BadRequest(new ApiErrorResponse(biz.Errors));

			return NoContent();
		}//eoa


	}//eoc
}//eons
