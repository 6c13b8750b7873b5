/*
 * Serves report definitions over HTTP and runs them. Besides create, read, update and delete on
 * reports, it lists the reports for an object type, returns the data a report on chosen records
 * would get, queues a PDF render job, accepts a request to cancel one, and hands out the finished
 * PDF. A render goes in steps: PostRenderReport returns a job id, the client follows that job
 * until it names an output file, then fetches the file from the anonymous download action with a
 * download token in place of a bearer token. All actions but the cancel request refuse with 503
 * while the shared server state is not open.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Util;
using Asp.Versioning;


namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// The four CRUD actions check the role on the ReportBiz type, while the list and data actions
    /// check the object type named in the request. Each action builds its own ReportBiz from the
    /// database context and the HTTP context.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/report")]
    [Produces("application/json")]
    [Authorize]
    public class ReportController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<ReportController> log;

        //STANDARD API SERVER STATE DECLARE
        private readonly ApiServerState serverState;

        public ReportController(AyContext dbcontext, ILogger<ReportController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // POST: api/report
        [HttpPost]
        public async Task<IActionResult> PostReport([FromBody] Report newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var newModelObject = await biz.CreateAsync(newObject);
            if (newModelObject == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The Location header points at GetReport for the new id, under the same API version
            // the request used.
            return CreatedAtAction(nameof(GetReport), new { id = newModelObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(newModelObject));
        }

        // GET: api/report/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetReport([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var dbObject = await biz.GetAsync(id, true);
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(dbObject));
        }

        // PUT: api/report
        [HttpPut]
        public async Task<IActionResult> PutReport([FromBody] Report updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var dbObject = await biz.PutAsync(updatedObject);
            if (dbObject == null)
            {
                // A concurrency conflict among the errors becomes 409 and any other failure 400.
                // Success returns only the new Concurrency value.
                if (biz.Errors.Exists(e => e.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            return Ok(ApiOkResponse.Response(new { Concurrency = dbObject.Concurrency }));
        }

        // DELETE: api/report/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteReport([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false from DeleteAsync is answered 400 with the biz errors.
            if (!await biz.DeleteAsync(id))
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();
        }

        // GET: api/report/list/8
        // The active reports of a type the user's roles allow, for picking one to print
        [HttpGet("list/{aType}")]
        public async Task<IActionResult> GetReportList([FromRoute] AyaType aType)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            // The role is checked against the requested object type, not the Report type, so a
            // user who can read that type may list its reports. The check runs before any biz is
            // built.
            if (!Authorized.HasReadFullRole(HttpContext.Items, aType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            return Ok(ApiOkResponse.Response(await biz.GetReportListAsync(aType)));
        }

        // POST: api/report/data
        // The data a report on the selected records gets, for the report designer
        [HttpPost("data")]
        public async Task<IActionResult> GetReportData([FromBody] DataListSelectedRequest selectedRequest)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            // The same rule applies, with the type taken from the request body. A null from the
            // biz means that type has no report data; it is answered 400 with INVALID_OPERATION
            // and the type named in the message.
            if (!Authorized.HasReadFullRole(HttpContext.Items, selectedRequest.AType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var biz = ReportBiz.GetBiz(ct, HttpContext);
            var reportData = await biz.GetReportDataForReportDesigner(selectedRequest);
            if (reportData == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, $"{selectedRequest.AType} objects can't be reported on"));
            return Ok(ApiOkResponse.Response(reportData));
        }

        // POST: api/report/render
        // Queues a render job; its status and log (with {"outputFileName":...} when done) come
        // from job-operations, the PDF from download/{outputFileName}
        [HttpPost("render")]
        public async Task<IActionResult> PostRenderReport([FromBody] DataListReportRequest reportRequest)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // A missing selection becomes an empty array, so the biz always receives a non-null id
            // list.
            reportRequest.SelectedRowIds ??= new long[0];
            var biz = ReportBiz.GetBiz(ct, HttpContext);
            //the render page calls back into this server at the address this request came in on
            var apiUrl = $"{Request.Scheme}://{Request.Host}{Request.PathBase}/api/v8/";
            // The job's deadline is the current UTC time plus AYANOVA_REPORT_RENDERING_TIMEOUT
            // minutes; for example, a setting of 3 on a request at 10:00 UTC gives 10:03 UTC. The
            // caller's user name travels with the job.
            var jobId = await biz.RequestRenderReport(reportRequest, DateTime.UtcNow.AddMinutes(ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT), apiUrl, UserNameFromContext.Name(HttpContext.Items));
            if (jobId == null)
            {
                // Authorization is left to the biz in this action: a NOT_AUTHORIZED error becomes
                // 403, a null with no errors at all becomes 404, and anything else becomes 400.
                if (biz.Errors.Exists(e => e.Code == ApiErrorCode.NOT_AUTHORIZED))
                    return StatusCode(403, new ApiNotAuthorizedResponse());
                if (!biz.HasErrors)
                    return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // The answer is 202 Accepted with the job id, since the render itself finishes later.
            return Accepted(new { JobId = jobId });
        }

        // POST: api/report/request-cancel
        [HttpPost("request-cancel")]
        public async Task<IActionResult> RequestCancelRender([FromBody] Guid gid)
        {
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            // Returns 202 once CancelJob has run, and the answer does not say whether a job with
            // that id existed.
            await ReportBiz.GetBiz(ct, HttpContext).CancelJob(gid);
            return Accepted();
        }

        // GET: api/report/download/abc123.pdf?t=<download token>
        // No bearer needed (a browser opens it), the download token stands for the user
        [AllowAnonymous]
        [HttpGet("download/{fileName}")]
        public async Task<IActionResult> DownloadAsync([FromRoute] string fileName, [FromQuery] string t)
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The token in the query string stands in for the signed-in user. An unknown token
            // waits three seconds before the 401, as does a missing file below, so each failed try
            // costs the caller that delay.
            var user = await UserBiz.ValidateDownloadTokenAndReturnUserAsync(t, ct);
            if (user == null)
            {
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }

            // FileUtil.GetFullPathForTemporaryFile turns the file name into a path, and only a
            // file that exists there is served.
            var filePath = FileUtil.GetFullPathForTemporaryFile(fileName);
            if (!System.IO.File.Exists(filePath))
            {
                await Task.Delay(3000);
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }
            // The file is served as a PDF, with the download name taken from the last part of the
            // resolved path.
            return PhysicalFile(filePath, "application/pdf", System.IO.Path.GetFileName(filePath));
        }
    }
}
