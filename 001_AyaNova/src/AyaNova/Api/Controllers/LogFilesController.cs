using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Util;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// The server's own log files (log-ayanova*.txt in AYANOVA_LOG_PATH): list them and read one.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/log-file")]
    [Produces("application/json")]
    [Authorize]
    public class LogFilesController : ControllerBase
    {
        private readonly ILogger<LogFilesController> log;
        private readonly ApiServerState serverState;
        private const string LOG_FILE_PATTERN = "log-ayanova*.txt";

        public LogFilesController(ILogger<LogFilesController> logger, ApiServerState apiServerState)
        {
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Log files, newest first, with their size and last write time
        /// </summary>
        [HttpGet]
        public ActionResult GetList()
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.LogFile))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            var ret = LogFiles()
                .Select(f => new FileInfo(f))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => new { name = f.Name, size = f.Length, modified = f.LastWriteTimeUtc })
                .ToList();
            return Ok(ApiOkResponse.Response(ret));
        }

        /// <summary>
        /// The text of one log file, by a name from the list
        /// </summary>
        [HttpGet("{logName}")]
        public async Task<IActionResult> GetLog([FromRoute] string logName)
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.LogFile))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            //only a name that is one of the log files, never a path
            var path = LogFiles().FirstOrDefault(f => Path.GetFileName(f) == logName);
            if (path == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "logName"));
            //the logger holds the current file open for writing
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var sr = new StreamReader(fs);
            var text = await sr.ReadToEndAsync();
            return Content(text, "text/plain");
        }

        private static string[] LogFiles()
        {
            var folder = ServerBootConfig.AYANOVA_LOG_PATH;
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return Array.Empty<string>();
            return Directory.GetFiles(folder, LOG_FILE_PATTERN);
        }
    }
}
