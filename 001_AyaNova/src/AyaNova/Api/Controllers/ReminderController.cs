/*
 * Serves reminder records over a versioned JSON API, with create, read, update and delete actions
 * plus a trimmed read for schedule display. Every action rejects with 503 while serverState says
 * the server is closed. It then checks the caller's role for the ReminderBiz business type and
 * passes the work to a ReminderBiz created from the database context and the current request. The
 * biz reports failure as null or false with details in its Errors list, which the actions map to
 * 400, or to 409 for concurrency conflicts on update.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Produces("application/json")]
    [Authorize]
    [Route("api/v{version:apiVersion}/reminder")]
    public class ReminderController : ControllerBase
    {
        /// <summary>
        /// Database context handed to ReminderBiz.GetBiz in every action that reaches data.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<ReminderController> log;
        /// <summary>
        /// Shared server state; when it is not open, each action returns its error code and reason
        /// with status 503.
        /// </summary>
        private readonly ApiServerState serverState;


        public ReminderController(AyContext dbcontext, ILogger<ReminderController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // POST: api/Reminder
        [HttpPost]
        public async Task<IActionResult> PostReminder([FromBody] Reminder newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //SECURITY
            var biz = ReminderBiz.GetBiz(ct, HttpContext);
            // Creating needs the create role for the biz's type, and this check runs before the
            // body's model state is examined.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result means the biz rejected the new reminder, with its reasons in
            // biz.Errors.
            var result = await biz.CreateAsync(newObject);

            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The version route value is included so the Location header resolves to GetReminder
            // under the same versioned route.
            return CreatedAtAction(nameof(GetReminder), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        // GET: api/Reminder/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetReminder([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //SECURITY
            var biz = ReminderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var result = await biz.GetAsync(id, true);

            // When GetAsync returns null, this action answers 400 with whatever the biz put in
            // Errors, not 404.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return Ok(ApiOkResponse.Response(result));
        }



        // PUT: api/Reminder
        [HttpPut]
        public async Task<IActionResult> PutReminder([FromBody] Reminder updatedObject)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            // Here the model state check runs before the role check, so an invalid body gets 400
            // even without the modify role.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //SECURITY
            var biz = ReminderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.PutAsync(updatedObject);

            if (result == null)
            {
                // A concurrency conflict reported by the biz is the only case that yields 409.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // The response holds just the record's new concurrency value.
            return Ok(ApiOkResponse.Response(new { concurrency = result.Concurrency }));
        }



        // DELETE: api/Reminder/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteReminder([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //SECURITY
            var biz = ReminderBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.DeleteAsync(id);

            // False from DeleteAsync means the biz refused the delete and recorded why in Errors.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();
        }



        // GET: api/Reminder/sched-info/{id}
        [HttpGet("sched-info/{id}")]
        public async Task<IActionResult> GetScheduleInfoView([FromRoute] long id)
        {
            if (!serverState.IsOpen) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            //BIZ SECURITY
            var biz = ReminderBiz.GetBiz(ct, HttpContext);
            // The schedule view needs the same full read role as GetReminder, even though it
            // returns fewer fields.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Fetch it
            var result = await biz.GetAsync(id, true);
            // This reuses the full GetAsync fetch and narrows the result afterwards, so a null
            // here is handled as in GetReminder.
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // Only colour, name, notes and the start and stop dates are returned, and the
            // anonymous object takes its property names from these members.
            return Ok(ApiOkResponse.Response(new { result.Color, result.Name, result.Notes, result.StartDate, result.StopDate }));

        }






    }//eoc
}
