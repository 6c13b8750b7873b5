/*
 * Serves the notification HTTP API: an anonymous pre-login status ping, counting, fetching and
 * deleting the caller's in-app notifications, an operations view and delete of the pending notify
 * event queue, and two sending endpoints. One sending endpoint queues general notifications for
 * chosen users; the other emails at once over SMTP. Every action but the ping checks the shared
 * server state and answers 503 with its error code and reason when the state blocks the call.
 * Per-user actions take the caller's id from HttpContext.Items, while queue actions check roles
 * for AyaType.OpsNotificationSettings. Direct SMTP finds a missing recipient address from a stored
 * record, sends through the shared mailer, then writes an event log entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/notify")]
    [Produces("application/json")]
    [Authorize]
    public class NotifyController : ControllerBase
    {
        /// <summary>
        /// Database context used by every action for reads, deletes and the raw fetched-flag
        /// update.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<NotifyController> log;
        /// <summary>
        /// Server open/closed state; reads refuse only when IsClosed, while the delete actions use
        /// IsOpen instead.
        /// </summary>
        private readonly ApiServerState serverState;
        /// <summary>
        /// All three dependencies are supplied by ASP.NET Core dependency injection for each
        /// request's controller instance.
        /// </summary>
        public NotifyController(AyContext dbcontext, ILogger<NotifyController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        /// <summary>
        /// Anonymous access to allow client to display messages before logging in
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet("hello")]
        public async Task<IActionResult> GetPreLoginPing()
        {
            // Sample logins are offered only when the license is an active trial and the database
            // still holds the trial users.
            bool showSampleLogins = false;
            if (AyaNova.Core.License.ActiveKey.Status == AyaNova.Core.License.GarroNexLicenseKey.LicenseStatus.ActiveTrial)
            {
                showSampleLogins = await DbUtil.DBHasTrialUsersAsync(ct, log);
            }
            // Tells the client whether the superuser still has its default credentials.
            bool suIsDefault = await UserBiz.SuperIsDefaultCredsAsync(ct);
            // SingleOrDefaultAsync expects at most one logo row; with none, every logo flag stays
            // false.
            var logo = await ct.Logo.AsNoTracking().SingleOrDefaultAsync();
            bool hasLargeLogo = false;
            bool hasMediumLogo = false;
            bool hasSmallLogo = false;
            // Only whether each logo size exists is reported, never the image data, so the
            // anonymous client can decide which sizes to request.
            if (logo != null)
            {
                if (logo.Small != null)
                {
                    hasSmallLogo = true;
                }
                if (logo.Medium != null)
                {
                    hasMediumLogo = true;
                }
                if (logo.Large != null)
                {
                    hasLargeLogo = true;
                }
            }
            bool canRequestUpgrade = true;
            return Ok(ApiOkResponse.Response(new
            {
                showSampleLogins,
                suIsDefault,
                hasLargeLogo,
                hasMediumLogo,
                hasSmallLogo,
                licenseConsentRequired = AyaNova.Core.License.LicenseConsentRequired,
                canRequestUpgrade,
            }));
        }
        /// <summary>
        /// Get a count of unfetched notifications for the signed in user
        /// </summary>
        /// <returns></returns>
        [HttpGet("new-count")]
        public async Task<IActionResult> GetNewCount()
        {
            // The caller's id is read before the state check so that user id 1 can still poll the
            // count while the server is closed.
            long UserId = UserIdFromContext.Id(HttpContext.Items);
            if (serverState.IsClosed && UserId != 1)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            // Counts only rows not yet marked fetched; GetAppNotifications is what sets that flag,
            // so the count drops to zero after a fetch.
            int tc = await ct.InAppNotification.CountAsync(z => z.UserId == UserId && z.Fetched == false);
            return Ok(ApiOkResponse.Response(tc));
        }
        [HttpGet("app-notifications")]
        public async Task<IActionResult> GetAppNotifications()
        {
            if (serverState.IsClosed)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            long UserId = UserIdFromContext.Id(HttpContext.Items);
            // The list is materialized before the update below, so the returned items still carry
            // their old Fetched values and the client can tell which ones are new.
            var ret = await ct.InAppNotification.AsNoTracking().Where(z => z.UserId == UserId).OrderByDescending(z => z.Created).ToListAsync();
            // Marks every notification of this user as fetched in one statement; EF Core turns the
            // interpolated values into SQL parameters.
            await ct.Database.ExecuteSqlInterpolatedAsync($"update ainappnotification set fetched={true} where userid = {UserId}");
            return Ok(ApiOkResponse.Response(ret));
        }
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteAppNotification([FromRoute] long id)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            long UserId = UserIdFromContext.Id(HttpContext.Items);
            // The lookup is by id alone, so ownership is checked separately below.
            var tmp = await ct.InAppNotification.FirstOrDefaultAsync(z => z.Id == id);
            if (tmp == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "id"));
            // A notification that belongs to someone else is refused with a 400 carrying
            // NOT_AUTHORIZED, not a 403.
            if (tmp.UserId != UserId)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_AUTHORIZED, null, "Can't delete notification for another user"));
            ct.InAppNotification.Remove(tmp);
            await ct.SaveChangesAsync();
            return NoContent();
        }
        /// <summary>
        /// Row shape for the queue view; DeliverAfter is computed in GetQueue and not read from
        /// storage.
        /// </summary>
        public record NotifyEventQueueItem(long Id,
        DateTime Created,
        DateTime EventDate,
        DateTime DeliverAfter,
        long UserId,
        string User,
        NotifyEventType EventType,
        AyaType AyaType,
        string Name
        );
        [HttpGet("queue")]
        public async Task<IActionResult> GetQueue()
        {
            if (serverState.IsClosed)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.OpsNotificationSettings))
            {
                return StatusCode(StatusCodes.Status403Forbidden,
                    new ApiNotAuthorizedResponse());
            }
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            List<NotifyEventQueueItem> tmp = new();
            // Loads the whole pending event queue, then looks up the user and subscription for
            // each event with two extra queries.
            var list = await ct.NotifyEvent.AsNoTracking().ToListAsync();
            foreach (var ne in list)
            {
                var whoName = await ct.User.AsNoTracking().Where(x => x.Id == ne.UserId).
                    Select(x => new
                    {
                        x.Active,
                        x.Name
                    }).FirstOrDefaultAsync();
                var _nt = await ct.NotifySubscription.AsNoTracking().FirstOrDefaultAsync(x => x.Id == ne.NotifySubscriptionId);
                // DeliverAfter = EventDate + AgeValue - AdvanceNotice, both being TimeSpans; for
                // example, an event at 10:00 with a 2-hour age value and 30 minutes of advance
                // notice gives 11:30.
                tmp.Add(new NotifyEventQueueItem(ne.Id, ne.Created, ne.EventDate, ne.EventDate + _nt.AgeValue - _nt.AdvanceNotice, ne.UserId, whoName.Name, ne.EventType, ne.AyaType, ne.Name));
            }
            return Ok(ApiOkResponse.Response(tmp));
        }
        [HttpDelete("notify-event/{id}")]
        public async Task<IActionResult> DeleteNotifyEvent([FromRoute] long id)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Removing queued events takes the delete role on the operations notification settings
            // type, not only the read role that viewing the queue needs.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.OpsNotificationSettings))
            {
                return StatusCode(StatusCodes.Status403Forbidden,
                    new ApiNotAuthorizedResponse());
            }
            var tmp = await ct.NotifyEvent.FirstOrDefaultAsync(z => z.Id == id);
            if (tmp == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "id"));
            ct.NotifyEvent.Remove(tmp);
            await ct.SaveChangesAsync();
            return NoContent();
        }
        /// <summary>
        /// Request body for direct-message; the constructor starts Users as an empty list so the
        /// property is never null before binding.
        /// </summary>
        public class NotifyDirectMessage
        {
            public NotifyDirectMessage()
            {
                Users = new List<long>();
            }
            [Required]
            public string Message { get; set; }
            [Required]
            public List<long> Users { get; set; }
        }
        /// <summary>
        /// user endpoint to send a general notification
        /// </summary>
        /// <param name="notifyDirectMessage"></param>
        /// <returns></returns>
        [HttpPost("direct-message")]
        public async Task<IActionResult> SendNotifyDirectMessage([FromBody] NotifyDirectMessage notifyDirectMessage)
        {
            if (serverState.IsClosed)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Each listed id gets its own queued general notification with the caller's name as
            // sender; an empty list queues nothing yet still returns 204.
            foreach (var u in notifyDirectMessage.Users)
            {
                // Id 0 entries are skipped; repeated ids are not merged, so each copy queues
                // another event.
                if (u != 0)
                    await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.GeneralNotification, notifyDirectMessage.Message, UserNameFromContext.Name(HttpContext.Items), null, u);
            }
            return NoContent();
        }
        /// <summary>
        /// Request body for direct-smtp: either ToAddress, or AType and ObjectId naming a record
        /// whose email address is used.
        /// </summary>
        public class NotifyDirectSMTP
        {
            public NotifyDirectSMTP()
            {

            }
            public long ObjectId { get; set; }
            /// <summary>
            /// Defaults to NoType, which skips the role check below and makes the record lookup
            /// fail if no address is given.
            /// </summary>
            public AyaType AType { get; set; } = AyaType.NoType;
            public string ToAddress { get; set; }
            public string Subject { get; set; }
            public string TextBody { get; set; }
            public string HTMLBody { get; set; }
        }
        [HttpPost("direct-smtp")]
        public async Task<IActionResult> SendNotifySmtpDirectMessage([FromBody] NotifyDirectSMTP notifyDirectSMTP)
        {
            if (serverState.IsClosed)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Mailing a record, or looking up its address, takes the right to change it, as the batch send does.
            if (notifyDirectSMTP.AType != AyaType.NoType && !Authorized.HasModifyRole(HttpContext.Items, notifyDirectSMTP.AType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            // This check runs after the role check, so a caller without the right role gets 403
            // even when SMTP delivery is off.
            if (!ServerGlobalOpsSettingsCache.Notify.SmtpDeliveryActive)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, null, "Email notifications are set to OFF at server, unable to send 'on request' type SMTP notification"));
            }
            if (string.IsNullOrWhiteSpace(notifyDirectSMTP.Subject))
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "Subject", "Subject field is required"));
            }
            //You can send html or text or both so must have at least one
            if (string.IsNullOrWhiteSpace(notifyDirectSMTP.TextBody) && string.IsNullOrWhiteSpace(notifyDirectSMTP.HTMLBody))
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, null, "TextBody or HTMLBody field is required"));
            }
            //Need either an address or an object Id to find the address
            if (string.IsNullOrWhiteSpace(notifyDirectSMTP.ToAddress))
            {
                if (notifyDirectSMTP.ObjectId == 0)
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "ObjectId", "No address or object id specified, no where to send this"));
                }
                else
                {
                    // Each supported type follows the same order: record not found, then no email
                    // address, then inactive, each giving its own 400 before the address is taken.
                    switch (notifyDirectSMTP.AType)
                    {
                        case AyaType.HeadOffice:
                            {
                                var tmp = await ct.HeadOffice.AsNoTracking().Where(x => x.Id == notifyDirectSMTP.ObjectId).Select(x => new { x.Name, x.EmailAddress, x.Active }).FirstOrDefaultAsync();
                                if (tmp == null)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "ObjectId"));
                                if (string.IsNullOrWhiteSpace(tmp.EmailAddress))
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "EmailAddress", $"HeadOffice {tmp.Name} doesn't have an email address no where to send this"));
                                if (!tmp.Active)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "Active", $"HeadOffice {tmp.Name} is not active, only active head offices can be emailed directly"));
                                notifyDirectSMTP.ToAddress = tmp.EmailAddress;
                                break;
                            }
                        case AyaType.Customer:
                            {
                                var tmp = await ct.Customer.AsNoTracking().Where(x => x.Id == notifyDirectSMTP.ObjectId).Select(x => new { x.Name, x.EmailAddress, x.Active }).FirstOrDefaultAsync();
                                if (tmp == null)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "ObjectId"));
                                if (string.IsNullOrWhiteSpace(tmp.EmailAddress))
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "EmailAddress", $"Customer {tmp.Name} doesn't have an email address no where to send this"));
                                if (!tmp.Active)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "Active", $"Customer {tmp.Name} is not active, only active customers can be emailed directly"));
                                notifyDirectSMTP.ToAddress = tmp.EmailAddress;
                                break;
                            }
                        case AyaType.Vendor:
                            {
                                var tmp = await ct.Vendor.AsNoTracking().Where(x => x.Id == notifyDirectSMTP.ObjectId).Select(x => new { x.Name, x.EmailAddress, x.Active }).FirstOrDefaultAsync();
                                if (tmp == null)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "ObjectId"));
                                if (string.IsNullOrWhiteSpace(tmp.EmailAddress))
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "EmailAddress", $"Vendor {tmp.Name} doesn't have an email address no where to send this"));
                                if (!tmp.Active)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "Active", $"Vendor {tmp.Name} is not active, only active Vendors can be emailed directly"));
                                notifyDirectSMTP.ToAddress = tmp.EmailAddress;
                                break;
                            }
                        case AyaType.User:
                            {
                                // Users keep their email address in UserOptions, so it is
                                // projected from there rather than from the user row.
                                var tmp = await ct.User.AsNoTracking().Include(z => z.UserOptions).Where(x => x.Id == notifyDirectSMTP.ObjectId).Select(x => new { x.Name, x.UserOptions.EmailAddress, x.Active }).FirstOrDefaultAsync();
                                if (tmp == null)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "ObjectId"));
                                if (string.IsNullOrWhiteSpace(tmp.EmailAddress))
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "EmailAddress", $"User {tmp.Name} doesn't have an email address no where to send this"));
                                if (!tmp.Active)
                                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "Active", $"User {tmp.Name} is not active, only active Users can be emailed directly"));
                                notifyDirectSMTP.ToAddress = tmp.EmailAddress;
                                break;
                            }
                        // Reached when ObjectId is set but no type names which table to search.
                        case AyaType.NoType:
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, "ToAddress", "No address or object type and id specified no where to send this"));
                        default:
                            // Any other type is refused, since only head offices, customers,
                            // vendors and users have a lookup here.
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "AType", "Specified Type not supported for 'on request' smtp"));
                    }
                }
            }
            //////All good up to here so fire off the message
            var currentUserId = UserIdFromContext.Id(HttpContext.Items);
            // The mailer is taken from the application's static service provider rather than
            // injected into the controller.
            var _mail = ServiceProviderProvider.Mailer;
            try
            {
                // Uses the cached global notify settings for delivery; the HTML body is passed
                // separately so text, HTML or both can go out.
                await _mail.SendEmailAsync(notifyDirectSMTP.ToAddress, notifyDirectSMTP.Subject, notifyDirectSMTP.TextBody, ServerGlobalOpsSettingsCache.Notify, null, null, notifyDirectSMTP.HTMLBody);
                // The log entry records the subject in quotes and the target address; it is
                // written only after the send returns without error.
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(currentUserId, notifyDirectSMTP.ObjectId, notifyDirectSMTP.AType, AyaEvent.DirectSMTP, $"\"{notifyDirectSMTP.Subject}\"->{notifyDirectSMTP.ToAddress}"), ct);
            }
            catch (Exception ex)
            {
                await NotifyEventHelper.AddOpsProblemEvent("SMTP direct message failed", ex);
                return StatusCode(500, new ApiErrorResponse(ApiErrorCode.API_SERVER_ERROR, null, ExceptionUtil.ExtractAllExceptionMessages(ex)));
            }
            // 202 Accepted with no body signals the message was handed to the mailer.
            return Accepted();
        }
    }//eoc
}//eons
