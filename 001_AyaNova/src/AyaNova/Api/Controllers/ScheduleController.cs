/*
 * Moves a scheduled item to a new time and user by routing the request on its Type to the business
 * object that owns that kind of item. Only work order scheduled users and reminders are handled.
 * Each branch builds its own biz, checks modify rights, and answers 204 on success or 400 with the
 * biz errors.
 */
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Schedule: moving a booked item to a new time (and user) from a schedule or gantt view.
    /// Hands the adjustment to the Biz of the item's type.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/schedule")]
    [Produces("application/json")]
    [Authorize]
    public class ScheduleController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<ScheduleController> log;
        private readonly ApiServerState serverState;
        public ScheduleController(AyContext dbcontext, ILogger<ScheduleController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // POST: api/schedule/adjust  {type, id, userId, start, end}
        [HttpPost("adjust")]
        public async Task<IActionResult> PostScheduleAdjust([FromBody] ScheduleItemAdjustParams p)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // The switch decides both which biz runs and which role check applies.
            switch (p.Type)
            {
                case AyaType.WorkOrderItemScheduledUser:
                    {
                        var biz = WorkOrderBiz.GetBiz(ct, HttpContext);
                        // Here the role is checked on WorkOrderItemScheduledUser rather than the
                        // biz's own type, and a user of a restricted type is refused 403 even with
                        // that role.
                        if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.WorkOrderItemScheduledUser) || biz.UserIsRestrictedType)
                            return StatusCode(403, new ApiNotAuthorizedResponse());
                        // A false result means the biz rejected the move, and its errors go back
                        // with 400.
                        if (!await biz.ScheduledUserPutNewScheduleTimeAsync(p))
                            return BadRequest(new ApiErrorResponse(biz.Errors));
                        return NoContent();
                    }
                case AyaType.Reminder:
                    {
                        var biz = ReminderBiz.GetBiz(ct, HttpContext);
                        if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                            return StatusCode(403, new ApiNotAuthorizedResponse());
                        if (!await biz.PutNewScheduleTimeAsync(p))
                            return BadRequest(new ApiErrorResponse(biz.Errors));
                        return NoContent();
                    }
                default:
                    // Any other type, such as a work order itself, is refused 400 without building
                    // a biz.
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "type", "Only work order scheduled users and reminders can be adjusted"));
            }
        }
    }
}
