/*
 * Serves authenticated JSON endpoints under the versioned notify-subscription route to create,
 * read, save and delete notification subscriptions, and to list the caller's own. The create,
 * read, save and delete actions follow the same gate sequence. A closed server returns 503, then a
 * NotifySubscriptionBiz is built for the request, the caller's role is checked against its BizType
 * for a 403, and the model state is validated. The work is then delegated to the biz object, and a
 * null or false result is turned into an error response from biz.Errors. The list action does not
 * use the biz object: it queries the injected context directly and resolves a status name for each
 * row.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using AyaNova.Biz;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using Asp.Versioning;
using static AyaNova.Api.ControllerHelpers.HttpContextHelpers;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Api.Controllers
{
	[ApiController]
	[ApiVersion("8.0")]
	[Route("api/v{version:apiVersion}/notify-subscription")]
	[Produces("application/json")]
	[Authorize]
	public class NotifySubscriptionController : ControllerBase
	{
		/// <summary>
		/// Per-request database context, handed to each biz object and also queried directly by the
		/// list action and GetStatusName.
		/// </summary>
		private readonly AyContext ct;
		private readonly ILogger<NotifySubscriptionController> log;
		private readonly ApiServerState serverState;
		public NotifySubscriptionController(AyContext dbcontext, ILogger<NotifySubscriptionController> logger, ApiServerState apiServerState)
		{
			ct = dbcontext;
			log = logger;
			serverState = apiServerState;
		}


		/// <summary>
		/// Create a NotifySubscription
		/// </summary>
		/// <param name="newObject"></param>
		/// <returns></returns>
		[HttpPost]
		public async Task<IActionResult> PostNotifySubscription([FromBody] NotifySubscription newObject, ApiVersion apiVersion)
		{
			// Closed-server check runs before any role or database work, so maintenance mode
			// answers every caller the same way.
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			NotifySubscriptionBiz biz = NotifySubscriptionBiz.GetBiz(ct, HttpContext);
			// Here the role check comes before model validation, so an unauthorized caller gets
			// 403 even with a malformed body.
			if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			NotifySubscription dbObject = await biz.CreateAsync(newObject);
			// CreateAsync signals failure with null and leaves the reasons in biz.Errors.
			if (dbObject == null) return BadRequest(new ApiErrorResponse(biz.Errors));

			// The Location header points at GetNotifySubscription, and it needs the version value
			// because the route template has a version segment.
			return CreatedAtAction(nameof(GetNotifySubscription), new { id = dbObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(dbObject));
		}//eoa


		/// <summary>
		/// Get the NotifySubscription with language strings
		/// </summary> 
		/// <param name="id"></param>
		/// <returns></returns>
		[HttpGet("{id}")]
		public async Task<IActionResult> GetNotifySubscription([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			NotifySubscriptionBiz biz = NotifySubscriptionBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			NotifySubscription dbObject = await biz.GetAsync(id, true);
			// A null from GetAsync is reported as 404.
			if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

			return Ok(ApiOkResponse.Response(dbObject));
		}//eoa


		/// <summary>
		/// Save a NotifySubscription
		/// </summary>
		/// <param name="updatedObject"></param>
		/// <returns></returns>
		[HttpPut]
		public async Task<IActionResult> PutNotifySubscription([FromBody] NotifySubscription updatedObject)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			// In Put and Delete, validation runs before the role check, so an invalid request gets
			// 400 before any 403.
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			NotifySubscriptionBiz biz = NotifySubscriptionBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

			var dbObject = await biz.PutAsync(updatedObject);
			if (dbObject == null)
			{
				// A concurrency conflict anywhere in the error list becomes 409, separating a
				// stale save from ordinary validation failures, which stay 400.
				if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
					return StatusCode(409, new ApiErrorResponse(biz.Errors));
				return BadRequest(new ApiErrorResponse(biz.Errors));
			}

			// Only the new concurrency value is returned, not the saved object.
			return Ok(ApiOkResponse.Response(new ConCurrencyInfo(dbObject.Concurrency)));
		}//eoa


		/// <summary>
		/// Delete a NotifySubscription
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[HttpDelete("{id}")]
		public async Task<IActionResult> DeleteNotifySubscription([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
			NotifySubscriptionBiz biz = NotifySubscriptionBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

			var success = await biz.DeleteAsync(id);
			// Any false result from DeleteAsync maps to 400 carrying the biz errors.
			if (!success) return BadRequest(new ApiErrorResponse(biz.Errors));

			return NoContent();
		}//eoa


		/// <summary>
		/// Get the current user's NotifySubscription list with enough info for list display
		/// </summary>
		/// <returns></returns>
		[HttpGet("list")]
		public async Task<IActionResult> GetQueue()
		{
			if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
			// The user id comes from the request's HttpContext.Items, so the query below returns
			// only the caller's own subscriptions.
			var UserId = UserIdFromContext.Id(HttpContext.Items);

			// This is a read-only query with no change tracking, ordered by Id so the list order
			// is stable between calls.
			List<NotifySubscription> list = await ct.NotifySubscription
				.AsNoTracking()
				.Where(z => z.UserId == UserId)
				.OrderBy(z => z.Id)
				.ToListAsync();

			var ret = new List<NotifySubscriptionRecord>();
			// Status names are awaited one at a time on the shared context, which does not allow
			// overlapping operations. For example, five subscriptions with two status events cost
			// two extra queries.
			foreach (NotifySubscription s in list)
			{
				ret.Add(new NotifySubscriptionRecord(s.Id, s.UserId, s.EventType, s.AyaType, s.DeliveryMethod, s.DeliveryAddress, s.Tags, await GetStatusName(s, ct), s.AgeValue, s.DecValue));
			}

			return Ok(ApiOkResponse.Response(ret));
		}//eoa


		private record NotifySubscriptionRecord(long id, long userid, NotifyEventType eventType, AyaType AyaType, NotifyDeliveryMethod deliveryMethod, string deliveryAddress, List<string> tags, string status, TimeSpan ageValue, decimal decValue);

		//find the name of the status item for workorder or quote if needed.  Returns null if no matching id found, empty string if not applicable
		private static async Task<string> GetStatusName(NotifySubscription s, AyContext ct)
		{

			// Work order status change and age events look up WorkOrderStatus by IdValue, and
			// quote events look up QuoteStatus. A missing id yields null from FirstOrDefaultAsync,
			// while any other event type returns an empty string, so a client can tell "status not
			// found" from "not applicable".
			switch (s.EventType)
			{
				case NotifyEventType.WorkorderStatusChange: case NotifyEventType.WorkorderStatusAge:
					var namewo = await ct.WorkOrderStatus.AsNoTracking().Where(x => x.Id == s.IdValue).Select(x => x.Name).FirstOrDefaultAsync();
					return namewo;


				case NotifyEventType.QuoteStatusChange: case NotifyEventType.QuoteStatusAge:
					return await ct.QuoteStatus.AsNoTracking().Where(x => x.Id == s.IdValue).Select(x => x.Name).FirstOrDefaultAsync();

			}
			return string.Empty;

		}//eoa



	}//eoc
}//eons
