/*
 * Handles HTTP requests for customer notification subscriptions: create, read, update and delete,
 * plus a preview of matching customers and a listing of all subscriptions. Most actions follow the
 * same gate order. First the shared server state must be open, or the action returns 503. Then a
 * role check returns 403 on failure, and a model-state check returns 400. The create, read, update
 * and delete actions then hand the work to a per-request CustomerNotifySubscriptionBiz built from
 * the injected AyContext and the current HttpContext. When a business call fails, the details are
 * read back from biz.Errors. The "who" and "list" actions query the context directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.DataList;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{

    /// <summary>
    /// The route template contains a {version:apiVersion} segment, so any link generated to these
    /// actions must supply a version route value.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/customer-notify-subscription")]
    [Produces("application/json")]
    [Authorize]
    public class CustomerNotifySubscriptionController : ControllerBase
    {
        /// <summary>
        /// Injected once per controller instance and shared by every action; ct is also handed to
        /// each Biz object and to GetStatusName.
        /// </summary>
        private readonly AyContext ct;
        private readonly ApiServerState serverState;
        private readonly ILogger<CustomerNotifySubscriptionController> log;
        //ctor
        public CustomerNotifySubscriptionController(AyContext dbcontext, ILogger<CustomerNotifySubscriptionController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }



        // POST: api/v8/CustomerNotifySubscription
        [HttpPost]
        public async Task<IActionResult> PostCustomerNotifySubscription([FromBody] CustomerNotifySubscription newObject, ApiVersion apiVersion)
        {
            // Authorization is checked before model validation here, so an unauthorized caller
            // gets 403 even when the body is invalid.
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = CustomerNotifySubscriptionBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));



            // A null result means the business layer rejected the object; the reasons are taken
            // from biz.Errors, not from an exception.
            var newDataObject = await biz.CreateAsync(newObject);
            if (newDataObject == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // Builds a 201 response whose Location points at GetCustomerNotifySubscription; the
            // version value is passed because the route template needs it to form the URL.
            return CreatedAtAction(nameof(GetCustomerNotifySubscription), new { id = newDataObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(newDataObject));

        }//post


        // GET: api/v8/CustomerNotifySubscription/{id}
        [HttpGet("{id}")]
        public async Task<IActionResult> GetCustomerNotifySubscription([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = CustomerNotifySubscriptionBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // A null result is reported as 404 NOT_FOUND, with no further detail from biz.Errors.
            var dataObject = await biz.GetAsync(id, true);
            if (dataObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dataObject));
        }


        // PUT: api/v8/CustomerNotifySubscription
        [HttpPut]
        public async Task<IActionResult> PutCustomerNotifySubscription([FromBody] CustomerNotifySubscription updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Unlike POST and GET, this action validates the model before the role check, so an
            // invalid body gets 400 regardless of the caller's roles.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var biz = CustomerNotifySubscriptionBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            //User modified version
            var result = await biz.PutAsync(updatedObject);
            // A failed update is split by error code: any CONCURRENCY_CONFLICT entry gives 409,
            // and any other failure gives 400.
            if (result == null)
            {
                //conflict == concurrency mismatch
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(StatusCodes.Status409Conflict, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the saved record's Concurrency value is returned, wrapped in an anonymous
            // object, not the full record.
            return Ok(ApiOkResponse.Response(new { result.Concurrency }));
        }


        // DELETE: api/v8/CustomerNotifySubscription/{id}
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteCustomerNotifySubscription([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var biz = CustomerNotifySubscriptionBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            // DeleteAsync reports failure as false rather than null; success returns 204 with no
            // body.
            var result = await biz.DeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }


        // POST: api/v8/CustomerNotifySubscription/who
        //Returns a list of name,id pairs of customers that match customer tag filter
        [HttpPost("who")]
        public async Task<IActionResult> GetWho([FromBody] List<string> customerTags, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // No Biz instance is created here, so the role check names the type directly; it needs
            // the create role, not a read role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.CustomerNotifySubscription))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // The returned fragment is concatenated straight after "active=true", so when
            // non-empty it must carry its own leading connector.
            string custTagsWhere = DataListSqlFilterCriteriaBuilder.TagFilterToSqlCriteriaHelper("acustomer.tags", customerTags, false);
            var ret = new List<CustomerNotifySubscriptionWhoRecord>();
            using (var cmd = ct.Database.GetDbConnection().CreateCommand())
            {
                // The raw command uses the context's underlying connection, so that connection is
                // opened explicitly before executing.
                await ct.Database.OpenConnectionAsync();
                // COALESCE turns a null email into an empty string, because GetString on a DBNull
                // column throws; column order here fixes the ordinals 0, 1 and 2 read below.
                cmd.CommandText = "select id, name, COALESCE(emailaddress,'') from acustomer where active=true " + custTagsWhere + " order by name";
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (reader.Read())
                        ret.Add(new CustomerNotifySubscriptionWhoRecord(reader.GetInt64(0), reader.GetString(1), reader.GetString(2)));
                }
            }
            return Ok(ApiOkResponse.Response(ret));
        }



        // GET: api/v8/CustomerNotifySubscription/list
        //Get listing of all subscription row records
        [HttpGet("list")]
        public async Task<IActionResult> GetList()
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            //No create check as the assumption of create subs would be you'd read 'em anyway, that'll be n/a for typical tech but fine
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.CustomerNotifySubscription))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            // Rows are read without change tracking and in Id order, so the listing order is
            // stable.
            var recs = await ct.CustomerNotifySubscription.AsNoTracking().OrderBy(z => z.Id).ToListAsync();
            var ret = new List<CustomerNotifySubscriptionRecord>();
            foreach (var rec in recs)
            {
                // Each row awaits its own status lookup on the same context, one after another; EF
                // Core does not allow concurrent operations on one context.
                ret.Add(new CustomerNotifySubscriptionRecord(rec.Id, rec.EventType, rec.AyaType, rec.CustomerTags, rec.Tags, await GetStatusName(rec, ct), rec.AgeValue, rec.DecValue));
            }

            return Ok(ApiOkResponse.Response(ret));

        }

        /// <summary>
        /// Shapes one row of the "who" response: the customer id, name and email, with email
        /// already turned into an empty string when null.
        /// </summary>
        record CustomerNotifySubscriptionWhoRecord(long Id, string Name, string EmailAddress);
        /// <summary>
        /// Shapes one row of the "list" response; status carries the resolved status name rather
        /// than the raw IdValue.
        /// </summary>
        record CustomerNotifySubscriptionRecord(long id, NotifyEventType eventType, AyaType AyaType, List<string> customerTags, List<string> tags, string status, TimeSpan ageValue, decimal decValue);

        /// <summary>
        /// Turns a subscription's IdValue into a status name only for status-change and status-age
        /// events. For example, a WorkorderStatusAge subscription with IdValue 7 returns the name
        /// of WorkOrderStatus row 7. If no row has that id, FirstOrDefaultAsync yields null rather
        /// than an empty string.
        /// </summary>
        private async static Task<string> GetStatusName(CustomerNotifySubscription s, AyContext ct)
        {
            switch (s.EventType)
            {
                case NotifyEventType.WorkorderStatusChange:
                case NotifyEventType.WorkorderStatusAge:
                    // Work order events look up IdValue in the WorkOrderStatus table.
                    return await ct.WorkOrderStatus.AsNoTracking().Where(x => x.Id == s.IdValue).Select(x => x.Name).FirstOrDefaultAsync();
                case NotifyEventType.QuoteStatusChange:
                case NotifyEventType.QuoteStatusAge:
                    // Quote events look up the same IdValue in the QuoteStatus table instead.
                    return await ct.QuoteStatus.AsNoTracking().Where(x => x.Id == s.IdValue).Select(x => x.Name).FirstOrDefaultAsync();
            }
            // Every other event type has no status, so an empty string is returned without a
            // query.
            return string.Empty;
        }
    }//eoc





}//eons
