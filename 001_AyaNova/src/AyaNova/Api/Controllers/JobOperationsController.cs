/*
 * Serves HTTP endpoints for background jobs: listing jobs and job logs, reading a job's status or
 * progress by Guid, queuing test, batch delete and batch direct-SMTP jobs, and asking for a job to
 * be cancelled. Each queuing endpoint builds an OpsJob, hands it to JobsBiz.AddJobAsync, writes a
 * Created event for AyaType.ServerJob through the injected context, and answers 202 with the job's
 * Guid, which the client then polls on the status and progress routes. Read routes are refused
 * with 503 only when the server state is closed, while routes that queue jobs require it to be
 * open.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using AyaNova.Models;
using System;
using System.Threading.Tasks;
using AyaNova.Biz;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Newtonsoft.Json.Linq;

namespace AyaNova.Api.Controllers
{
    ///<Summary>
    ///Background job operations
    ///</summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/job-operations")]
    [Produces("application/json")]
    [Authorize]
    public class JobOperationsController : ControllerBase
    {
        /// <summary>
        /// Per-request database context; it is handed to JobOperationsBiz and used for every event
        /// log write in this controller.
        /// </summary>
        readonly AyContext ct;
        readonly ILogger log;
        /// <summary>
        /// Shared server state checked at the start of most routes; IsClosed gates the read routes
        /// and !IsOpen gates the job-creating routes, so a state that is neither open nor closed
        /// still allows reads but blocks new jobs.
        /// </summary>
        readonly ApiServerState serverState;
        public JobOperationsController(AyContext dbcontext, ILogger<JobOperationsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Get the list of all JobOperations in the system. This would only be of interest to a super admin who might be assisting client with support or something like that.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> List()
        {
            //--------------------------------------------
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            //--------------------------------------------
            //AUTHORIZE
            //must have full read access to jobs
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerJob))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // The business object is built per request from the caller's user id and roles held in
            // HttpContext.Items, so it acts with the current user's identity.
            var serverController = new JobOperationsBiz(ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items));


            var ret = await serverController.GetJobListAsync();

            //--------------------------------------------
            //ALL DONE
            return Ok(ApiOkResponse.Response(ret));

        }//eom


        /// <summary>
        /// Get the job status
        /// </summary>
        /// <returns></returns>
        [HttpGet("status/{gid}")]
        public async Task<IActionResult> GetJobStatus([FromRoute] Guid gid)
        {
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Status is read through the static JobsBiz rather than the per-request context; gid
            // comes straight from the route.
            JobStatus js = await JobsBiz.GetJobStatusAsync(gid);
            return Ok(ApiOkResponse.Response(js));
        }

        /// <summary>
        /// Get the job progress
        /// </summary>
        /// <returns></returns>
        [HttpGet("progress/{gid}")]
        public async Task<IActionResult> GetJobProgress([FromRoute] Guid gid)
        {
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Same pattern as the status route, returning the progress object for the given gid
            // wrapped in ApiOkResponse.
            JobProgress jp = await JobsBiz.GetJobProgressAsync(gid);
            return Ok(ApiOkResponse.Response(jp));
        }


        /// <summary>
        /// Get the job (or all jobs if gid ==empty Guid) logs
        /// </summary>
        /// <returns></returns>
        [HttpGet("logs/{gid}")]
        public async Task<IActionResult> GetLogs([FromRoute] Guid gid)
        {
            //--------------------------------------------
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var serverController = new JobOperationsBiz(ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items));
            // The route Guid is passed through unchanged, so any special meaning of an empty Guid
            // is decided inside GetJobLogListAsync.
            var ret = await serverController.GetJobLogListAsync(gid);
            //--------------------------------------------
            //ALL DONE
            return Ok(ApiOkResponse.Response(ret));
        }

        /// <summary>
        /// Get all job logs (no Guid needed)
        /// </summary>
        [HttpGet("logs/all-jobs")]
        public async Task<IActionResult> GetAllLogs()
        {
            //--------------------------------------------
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //AUTHORIZE
            //must have read full role to server job
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerJob))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var serverController = new JobOperationsBiz(ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items));
            // This fixed route lets clients fetch every job's log without supplying a Guid at all.
            var ret = await serverController.GetAllJobsLogsListAsync();
            //--------------------------------------------
            //ALL DONE
            return Ok(ApiOkResponse.Response(ret));

        }//eom



        /// <summary>
        /// START A TEST JOB
        /// </summary>
        [HttpPost("test-job")]
        public async Task<IActionResult> TestWidgetJob()
        {
            //--------------------------------------------
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            ///AUTHORIZE  
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.ServerJob))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // Only the name and job type are set; every other OpsJob field keeps its default
            // value.
            OpsJob job = new OpsJob();
            job.Name = "TestJob";
            job.JobType = JobType.TestJob;

            // The job is queued first and its GId is read afterwards for the reply, so the event
            // log and response refer to the queued job.
            await JobsBiz.AddJobAsync(job);

            // The event uses object id 0 and a text of job type then name, for example "TestJob
            // TestJob".
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, $"{job.JobType} {job.Name}"), ct);

            // 202 Accepted is returned because the job runs in the background; the body carries
            // only the job Guid.
            return Accepted(new JobIdReply<Guid>(job.GId));

        }//eom

        ///<summary>
        ///Handle batch delete functionality
        ///</summary>
        [HttpPost("batch-delete")]
        public async Task<IActionResult> BatchDeleteObjects([FromBody] DataListSelectedRequest selectedRequest)
        {
            //--------------------------------------------
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // The body can bind as null, so this check must come before any use of
            // selectedRequest.AType or SelectedRowIds below.
            if (selectedRequest == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, null, "DataListSelectedRequest is required"));

            // Permission is the delete role on the object type being deleted, not a role on
            // ServerJob.
            if (!Authorized.HasDeleteRole(HttpContext.Items, selectedRequest.AType))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            //--------------------------------------------
            //populate the selected ID's
            if (selectedRequest.SelectedRowIds.Length == 0)
                selectedRequest.SelectedRowIds = await selectedRequest.RehydrateIdList(ct, UserRolesFromContext.Roles(HttpContext.Items), log, UserIdFromContext.Id(HttpContext.Items), UserTranslationIdFromContext.Id(HttpContext.Items));

            //--------------------------------------------
            //JOB DATA parameters
            //--------------------------------------------
            //Serializing a value tuple is not supported in .NET Core 3.1
            //so we use a custom typed struct here instead to store the ids

            //use JObject instead, works with JSON import too    
            string JobName = $"LT:BatchDeleteJob - LT:{selectedRequest.AType} ({selectedRequest.SelectedRowIds.Length}) LT:User {UserNameFromContext.Name(HttpContext.Items)}";

            // The id array is wrapped in IdListJobParameters and turned into a JObject; its JSON
            // text is stored in JobInfo below so the job runner can read the ids back.
            var JobParams = JObject.FromObject(new IdListJobParameters<long[]>(selectedRequest.SelectedRowIds));

            //Add to job manager
            OpsJob job = new OpsJob();
            // For three selected customers the name reads like "LT:BatchDeleteJob - LT:Customer
            // (3) LT:User " followed by the user name; the LT: prefixes mark parts meant for
            // translation.
            job.Name = JobName;
            job.AType = selectedRequest.AType;
            job.JobType = JobType.BatchCoreObjectOperation;
            // Batch delete and batch SMTP share JobType.BatchCoreObjectOperation; only SubType
            // tells them apart, with AType naming the objects to act on.
            job.SubType = JobSubType.Delete;
            job.Exclusive = false;
            job.JobInfo = JobParams.ToString();

            await JobsBiz.AddJobAsync(job);

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, JobName), ct);

            return Accepted(new JobIdReply<Guid>(job.GId));
        }//eom



        ///<summary>
        ///Handle batch SMTP send functionality
        ///</summary>
        [HttpPost("batch-direct-smtp")]
        public async Task<IActionResult> BatchDirectSMTPObjects([FromBody] BatchDirectSMTPParams batchDirectSMTPParams)
        {
            //--------------------------------------------
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // This server setting is checked before the body is examined, so while SMTP delivery
            // is off every request gets this 400, even one with a null body.
            if (!AyaNova.Util.ServerGlobalOpsSettingsCache.Notify.SmtpDeliveryActive)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_MISSING_PROPERTY, null, "Email notifications are set to OFF at server, unable to send 'on request' type SMTP notification"));


            if (batchDirectSMTPParams == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, null, "batchDirectSMTPParams is required"));

            // The nested request is checked separately because the outer parameters can be present
            // with SelectedRequest left null.
            if (batchDirectSMTPParams.SelectedRequest == null)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, null, "batchDirectSMTPParams.DataListSelectedRequest is required"));

            // Use the switch pattern to allow only users, customers, head offices and vendors
            switch (batchDirectSMTPParams.SelectedRequest.AType)
            {
                // Allowed types fall through to break; any other type ends the request with a 400
                // naming the AType field.
                case AyaType.User:
                case AyaType.Customer:
                case AyaType.HeadOffice:
                case AyaType.Vendor:
                    break;
                default:
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "AType", "Specified Type not supported"));
            }

            // Sending needs the modify role on the recipients' object type, unlike batch delete,
            // which needs the delete role.
            if (!Authorized.HasModifyRole(HttpContext.Items, batchDirectSMTPParams.SelectedRequest.AType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //--------------------------------------------
            //populate the selected ID's
            if (batchDirectSMTPParams.SelectedRequest.SelectedRowIds.Length == 0)
                batchDirectSMTPParams.SelectedRequest.SelectedRowIds = await batchDirectSMTPParams.SelectedRequest.RehydrateIdList(ct, UserRolesFromContext.Roles(HttpContext.Items), log, UserIdFromContext.Id(HttpContext.Items), UserTranslationIdFromContext.Id(HttpContext.Items));

            //--------------------------------------------
            //JOB DATA parameters
            //--------------------------------------------
            //use JObject instead, works with JSON import too    
            string JobName = $"LT:BatchDirectSMTP - LT:{batchDirectSMTPParams.SelectedRequest.AType} ({batchDirectSMTPParams.SelectedRequest.SelectedRowIds.Length}), LT:User {UserNameFromContext.Name(HttpContext.Items)}, LT:MemoSubject '{batchDirectSMTPParams.Subject}'";
            // Ids, subject and text body are packed in that order into BatchMessageJobParameters
            // and serialized to JSON for JobInfo.
            var JobParams = JObject.FromObject(new BatchMessageJobParameters<long[], string, string>(batchDirectSMTPParams.SelectedRequest.SelectedRowIds, batchDirectSMTPParams.Subject, batchDirectSMTPParams.TextBody));

            //Add to job manager
            OpsJob job = new OpsJob();
            job.Name = JobName;
            job.AType = batchDirectSMTPParams.SelectedRequest.AType;
            job.JobType = JobType.BatchCoreObjectOperation;
            // The DirectSMTP subtype is what routes this job to the send path instead of deletion.
            job.SubType = JobSubType.DirectSMTP;
            job.Exclusive = false;
            job.JobInfo = JobParams.ToString();

            await JobsBiz.AddJobAsync(job);

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, JobName), ct);

            return Accepted(new JobIdReply<Guid>(job.GId));
        }//eom






        /// <summary>
        /// REQUEST CANCEL JOB
        /// </summary>
        /// <returns></returns>
        [HttpPost("request-cancel")]
        public async Task<IActionResult> RequestCancelJob([FromBody] Guid gid)
        {
            // The Guid is bound from the request body as a bare JSON value rather than from the
            // route.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // This only records a cancel request; the running job is not known to have stopped
            // when the call returns.
            await JobsBiz.RequestCancelAsync(gid);

            // 202 with no body tells the client the request was taken, not that cancellation
            // finished; the status route shows the outcome.
            return Accepted();
        }


    }//eoc
}//eons
