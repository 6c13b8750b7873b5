/*
 * Reads and replaces the single global notification settings record for operations through
 * GlobalOpsNotificationSettingsBiz, and sends a test email to check the SMTP configuration. Read
 * and replace follow the same order as the other settings controllers: a 503 while the server is
 * closed, a role check against the biz type, model validation, then the biz call, with a failed
 * replace reported as 409. The test endpoint checks the modify role for the notification settings
 * type directly and leaves the send to CoreJobNotify, turning any result other than "ok" into a
 * 500 that carries that result text.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/global-ops-notification-setting")]
    [Produces("application/json")]
    [Authorize]
    public class GlobalOpsNotificationSettingsController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<GlobalOpsNotificationSettingsController> log;
        private readonly ApiServerState serverState;
        public GlobalOpsNotificationSettingsController(AyContext dbcontext, ILogger<GlobalOpsNotificationSettingsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        [HttpGet]
        public async Task<IActionResult> GetGlobalOpsNotificationSettings()
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = GlobalOpsNotificationSettingsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var dbobject = await biz.GetAsync(true);
            // A null result means no settings record exists and becomes a 404.
            if (dbobject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dbobject));
        }

        [HttpPut]
        public async Task<IActionResult> ReplaceGlobalOpsNotificationSettings([FromBody] GlobalOpsNotificationSettings updatedObject)
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = GlobalOpsNotificationSettingsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            var dbObject = await biz.PutAsync(updatedObject);
            // Any failure from PutAsync, not only a concurrency clash, comes back as 409 with
            // biz.Errors as the body.
            if (dbObject == null)
                return StatusCode(409, new ApiErrorResponse(biz.Errors));

            // Only the new concurrency token is returned, which the client must send with its next
            // replace.
            return Ok(ApiOkResponse.Response(new { concurrency = dbObject.Concurrency }));
        }
        //Tests SMTP delivery configs with email to email address in param
        [HttpPost, Route("test-smtp-settings/{toAddress}"), Authorize]
        public async Task<IActionResult> PostTestSmtpDelivery([FromRoute] string toAddress)
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Sending a test email needs the same modify role as changing the notification
            // settings, checked against that type rather than through a biz object.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.OpsNotificationSettings))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            // TestSMTPDelivery reports its outcome as a string, with "ok" meaning success and any
            // other text describing the failure.
            var results = await CoreJobNotify.TestSMTPDelivery(toAddress);
            if (results != "ok")
                return StatusCode(StatusCodes.Status500InternalServerError, new ApiErrorResponse(ApiErrorCode.API_SERVER_ERROR, null, results));

            // On success the body is the string "ok".
            return Ok(ApiOkResponse.Response(results));
        }

    } //eoc
} //eons
