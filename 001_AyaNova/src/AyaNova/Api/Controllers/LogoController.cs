/*
 * Stores and serves the business logo as image bytes plus a content type for each of three sizes,
 * all held in one Logo row. GET reads that row without tracking and picks the size. POST reads one
 * uploaded file into the chosen size, creating the row if none exists, and DELETE clears one size.
 * Both changes need modify rights on the Global type, save, and then log a Modified event.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// The business logo (one row of alogo) in sizes small, medium and large: read anonymously (the
    /// login page and reports show it; notify/hello says which sizes exist), changed by a business admin.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/logo")]
    [Produces("application/json")]
    [Authorize]
    public class LogoController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<LogoController> log;
        private readonly ApiServerState serverState;
        public LogoController(AyContext dbcontext, ILogger<LogoController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        [AllowAnonymous]
        [HttpGet("{size}")]
        public async Task<IActionResult> GetLogo([FromRoute] string size)
        {
            // Answers in every server state, like notify/hello, so the login page can show it
            var logo = await ct.Logo.AsNoTracking().SingleOrDefaultAsync();
            (byte[] data, string type) = Pick(logo, size);
            // A missing row, an unknown size and a size never set all end here as 404, because
            // Pick gives (null, null) for the first two.
            if (data == null || data.Length == 0)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            // A size saved without a content type is served as image/png.
            return File(data, type ?? "image/png");
        }

        // multipart form with one image file
        [HttpPost("{size}")]
        [DisableFormValueModelBinding]
        [RequestSizeLimit(15728640)]//15MB
        public async Task<IActionResult> PostLogo([FromRoute] string size)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Logo changes are guarded by modify rights on the Global type, not by a logo type of
            // their own.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.Global))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            // The size must match exactly in lower case; "Small" gets 400.
            if (!IsSize(size))
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "size", "small, medium or large"));
            if (!MultipartRequestHelper.IsMultipartContentType(Request.ContentType))
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Expected a multipart request, but got " + Request.ContentType));

            // The upload goes to a temporary file first; the finally block below deletes it on
            // every return path, the early 400s included.
            var upload = await ApiUploadProcessor.ProcessUploadAsync(HttpContext);
            try
            {
                if (!string.IsNullOrWhiteSpace(upload.Error))
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, null, upload.Error));
                // Only the first uploaded file is used.
                var file = upload.UploadedFiles.FirstOrDefault();
                if (file == null)
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, "file"));
                byte[] data = await System.IO.File.ReadAllBytesAsync(file.InitialUploadedPathName);

                // This read is tracked, so the size set below is saved by SaveChangesAsync; a new
                // row is added when the table is empty.
                var logo = await ct.Logo.SingleOrDefaultAsync();
                if (logo == null) { logo = new Logo(); ct.Logo.Add(logo); }
                Set(logo, size, data, file.MimeType);
                await ct.SaveChangesAsync();
                // The event uses object id 0 on the Global type and names the size, e.g. "logo
                // medium".
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.Global, AyaEvent.Modified, $"logo {size}"), ct);
                return NoContent();
            }
            finally
            {
                ApiUploadProcessor.DeleteTempUploadFile(upload);
            }
        }

        [HttpDelete("{size}")]
        public async Task<IActionResult> DeleteLogo([FromRoute] string size)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.Global))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!IsSize(size))
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "size", "small, medium or large"));
            var logo = await ct.Logo.SingleOrDefaultAsync();
            // With no logo row there is nothing to clear, and the reply is still 204.
            if (logo != null)
            {
                // Clearing both the bytes and the type makes a later GET of this size answer 404.
                Set(logo, size, null, null);
                await ct.SaveChangesAsync();
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.Global, AyaEvent.Modified, $"logo {size} removed"), ct);
            }
            return NoContent();
        }

        private static bool IsSize(string size) => size == "small" || size == "medium" || size == "large";

        /// <summary>
        /// Maps a size to its bytes and type; no row or an unknown size gives (null, null).
        /// </summary>
        private static (byte[], string) Pick(Logo logo, string size)
        {
            if (logo == null) return (null, null);
            switch (size)
            {
                case "small": return (logo.Small, logo.SmallType);
                case "medium": return (logo.Medium, logo.MediumType);
                case "large": return (logo.Large, logo.LargeType);
                default: return (null, null);
            }
        }

        /// <summary>
        /// Writes only the chosen size and leaves the other two as they were; an unknown size
        /// changes nothing, and callers check IsSize first.
        /// </summary>
        private static void Set(Logo logo, string size, byte[] data, string type)
        {
            switch (size)
            {
                case "small": logo.Small = data; logo.SmallType = type; break;
                case "medium": logo.Medium = data; logo.MediumType = type; break;
                case "large": logo.Large = data; logo.LargeType = type; break;
            }
        }
    }
}
