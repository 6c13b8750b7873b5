/*
 * Exposes backup operations over HTTP: queuing an immediate backup as a server job, reporting
 * backup status, streaming a backup file and erasing one. Each action first checks the shared
 * server state, then the caller's roles for the Backup type, before reaching files through
 * FileUtil or jobs through JobsBiz. The download action has no Authorize attribute and instead
 * resolves the user from a token in the query string, so its role check reads that user's roles
 * rather than the request context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Asp.Versioning;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;
using System.Linq;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/backup")]
    [Produces("application/json")]
    public class BackupController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<BackupController> log;
        private readonly ApiServerState serverState;
        public BackupController(AyContext dbcontext, ILogger<BackupController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        #region methods

        // POST: api/v{version}/backup/backup-now
        [HttpPost("backup-now")]
        [Authorize]
        public async Task<IActionResult> PostBackupNow()
        {
            // This action and the status action are refused only when the server is closed,
            // whereas download and delete require it to be open.
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.Backup)) return StatusCode(403, new ApiNotAuthorizedResponse());

            //Create job for immediate execution
            string JobName = "LT:BackupNow LT:User " + UserNameFromContext.Name(HttpContext.Items);
            // The backup does not run in this request: the job is queued with Exclusive set, and
            // its name carries the requesting user's name for the event log.
            OpsJob j = new OpsJob();
            j.Name = JobName;
            j.AType = AyaType.NoType;
            j.JobType = JobType.Backup;
            j.SubType = JobSubType.NotSet;
            j.Exclusive = true;
            await JobsBiz.AddJobAsync(j);
            await EventLogProcessor.LogEventToDatabaseAsync(new AyaNova.Models.Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, JobName), ct);
            // 202 Accepted returns the queued job's GId so the client can follow it, because the
            // backup's outcome is not known when this returns.
            return Accepted(new { Id = j.GId });

        }


        // GET: api/v{version}/backup/status
        [HttpGet("status")]
        [Authorize]
        public ActionResult BackupStatus()
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Backup)) return StatusCode(403, new ApiNotAuthorizedResponse());
            return Ok(ApiOkResponse.Response(FileUtil.BackupStatusReport()));
        }

        // GET: Download/BACKUPNAME 
        [HttpGet("download/{fileName}")]
        public async Task<IActionResult> DownloadAsync([FromRouteAttribute] string fileName, [FromQuery] string t)
        {
            //Have to use a bearer token in query string to authorize this stream type naturally
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var user = await UserBiz.ValidateDownloadTokenAndReturnUserAsync(t, ct);
            if (user == null)
            {
                // Each rejected download waits three seconds before answering, which slows
                // repeated guesses at tokens or file names.
                await Task.Delay(3000);
                return StatusCode(401,new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED, null));
            }

            // Roles come from the user the token resolved to, not from HttpContext.Items, and
            // downloading needs modify rights on Backup rather than just read.
            if (!Authorized.HasModifyRole(user.Roles, AyaType.Backup))
            {
                await Task.Delay(3000);
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            //does file exist?
            if (!FileUtil.BackupFileExists(fileName))
            {
                await Task.Delay(3000);
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }
            string mimetype = "application/octet-stream";
            // The suffix test is case-sensitive and has no dot: "db.zip" gets application/zip,
            // while "db.ZIP" falls back to application/octet-stream.
            if (fileName.EndsWith("zip")) mimetype = "application/zip";
            string utilityFilePath = FileUtil.GetFullPathForBackupFile(fileName);
            // The download is logged against the token's user with object id 0 before the file is
            // streamed back under its own name.
            await EventLogProcessor.LogEventToDatabaseAsync(new AyaNova.Models.Event(user.Id, 0, AyaType.NoType, AyaEvent.UtilityFileDownload, fileName), ct);
            return PhysicalFile(utilityFilePath, mimetype, fileName);
        }


        // DELETE: delete a server settings backuip file
        // api/v8.0/backup/sjbakup-10-25-21-13-52-8.1.9-2303.json
        // NOTE: This can't be authorized the same as regular AyaNova files because it doesn't get stored in the regular db table
        // but rather a normalized JSON serialized version so obj.ModifyAccessLevelSufficient and such require data from db table 
        // so to save time/effort I just only authorize against the Backup role not the regular Auth roles

        [HttpDeleteAttribute("{name}")]
        [Authorize]
        public ActionResult DeleteBackupFile([FromRouteAttribute] string name)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var biz = CustomerBiz.GetBiz(ct, HttpContext);
            // Authorization rests on the Delete role for Backup alone; erasing then goes through
            // FileUtil.EraseBackupFile, and the action answers 204 once that call returns.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.Backup)) return StatusCode(403, new ApiNotAuthorizedResponse());

            FileUtil.EraseBackupFile(name);
            return NoContent();
        }
        #endregion methods
    }
}
