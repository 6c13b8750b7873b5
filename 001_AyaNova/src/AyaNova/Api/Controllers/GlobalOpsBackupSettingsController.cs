/*
 * Reads and replaces the single global backup settings record for operations through
 * GlobalOpsBackupSettingsBiz. Both actions refuse with 503 while the server is closed and check
 * the caller's role against the biz object's BizType. The read checks the role before model
 * validation, the replace checks model validation before the role, and a failed replace is
 * reported as 409 with the biz errors.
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
    [Route("api/v{version:apiVersion}/global-ops-backup-setting")]
    [Produces("application/json")]
    [Authorize]
    public class GlobalOpsBackupSettingsController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<GlobalOpsBackupSettingsController> log;
        private readonly ApiServerState serverState;
        public GlobalOpsBackupSettingsController(AyContext dbcontext, ILogger<GlobalOpsBackupSettingsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        [HttpGet]
        public async Task<IActionResult> GetGlobalOpsBackupSettings()
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = GlobalOpsBackupSettingsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result means no settings record exists and becomes a 404.
            var dbobject = await biz.GetAsync(true);
            if (dbobject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dbobject));
        }

        [HttpPut]
        public async Task<IActionResult> ReplaceGlobalOpsBackupSettings([FromBody] GlobalOpsBackupSettings updatedObject)
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = GlobalOpsBackupSettingsBiz.GetBiz(ct, HttpContext);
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
    } //eoc
} //eons
