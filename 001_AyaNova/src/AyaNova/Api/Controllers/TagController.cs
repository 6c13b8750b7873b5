/*
 * Serves tag lookups and batch tag edits. The two read routes pass a query string to TagBiz and
 * return either a plain or a cloud tag list. The six batch routes all go through BatchJob, which
 * checks the server is open, the model is valid and the caller may modify the target type. It then
 * normalizes the tag (and the target tag for a replace), packs them with any selected ids into
 * JSON, and queues a non-exclusive job through JobsBiz. The request answers 202 with the job's
 * Guid once the job is queued and an event is logged, without waiting for the job to run.
 */
using System;
using System.Threading.Tasks;
using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Tags: filtered tag list and tag cloud (TagBiz), and the batch tag add / remove / replace jobs that
    /// each Biz's HandleJobAsync runs (on the selected rows, or on every object of a type for the -any routes).
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/tag-list")]
    [Produces("application/json")]
    [Authorize]
    public class TagController : ControllerBase
    {
        /// <summary>
        /// Per-request EF context, passed into TagBiz and used to turn a row selection into
        /// concrete ids.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<TagController> log;
        private readonly ApiServerState serverState;
        public TagController(AyContext dbcontext, ILogger<TagController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        [HttpGet("list")]
        public async Task<IActionResult> GetList([FromQuery] string query)
        {
            // Each route here checks server state first; when it is closed the reply is 503 with
            // the state's error code and reason, before any query or role check.
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            return Ok(ApiOkResponse.Response(await TagBiz.TagListFilteredAsync(ct, query)));
        }

        [HttpGet("cloudlist")]
        public async Task<IActionResult> GetCloudList([FromQuery] string query)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            return Ok(ApiOkResponse.Response(await TagBiz.CloudListFilteredAsync(ct, query)));
        }

        /// <summary>
        /// The row-selection routes take the object type from the request body, so the role check
        /// and the job's AType follow the body's AType, not the route.
        /// </summary>
        [HttpPost("batch-add/{tag}")]
        public Task<IActionResult> BatchAdd([FromRoute] string tag, [FromBody] DataListSelectedRequest selectedRequest) => BatchJob(JobSubType.TagAdd, selectedRequest.AType, selectedRequest, tag, null);

        [HttpPost("batch-remove/{tag}")]
        public Task<IActionResult> BatchRemove([FromRoute] string tag, [FromBody] DataListSelectedRequest selectedRequest) => BatchJob(JobSubType.TagRemove, selectedRequest.AType, selectedRequest, tag, null);

        [HttpPost("batch-replace/{tag}")]
        public Task<IActionResult> BatchReplace([FromRoute] string tag, [FromQuery] string toTag, [FromBody] DataListSelectedRequest selectedRequest) => BatchJob(JobSubType.TagReplace, selectedRequest.AType, selectedRequest, tag, toTag);

        /// <summary>
        /// The -any routes pass a null selection, so no idList is written into the job data.
        /// </summary>
        [HttpPost("batch-add-any/{ayaType}/{tag}")]
        public Task<IActionResult> BatchAddAny([FromRoute] AyaType ayaType, [FromRoute] string tag) => BatchJob(JobSubType.TagAddAny, ayaType, null, tag, null);

        [HttpPost("batch-remove-any/{ayaType}/{tag}")]
        public Task<IActionResult> BatchRemoveAny([FromRoute] AyaType ayaType, [FromRoute] string tag) => BatchJob(JobSubType.TagRemoveAny, ayaType, null, tag, null);

        [HttpPost("batch-replace-any/{ayaType}/{tag}")]
        public Task<IActionResult> BatchReplaceAny([FromRoute] AyaType ayaType, [FromRoute] string tag, [FromQuery] string toTag) => BatchJob(JobSubType.TagReplaceAny, ayaType, null, tag, toTag);

        // Queues a BatchCoreObjectOperation job; without a selected request the Biz takes every object of the type
        private async Task<IActionResult> BatchJob(JobSubType subType, AyaType ayaType, DataListSelectedRequest selectedRequest, string tag, string toTag)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Rights are checked against the type whose objects get tagged: modify rights on that
            // type are required for add, remove and replace alike.
            if (!Authorized.HasModifyRole(HttpContext.Items, ayaType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // Normalizing comes before the emptiness check, so a tag that normalizes to empty is
            // rejected with 400 VALIDATION_REQUIRED.
            tag = TagBiz.NormalizeTag(tag);
            bool replace = subType == JobSubType.TagReplace || subType == JobSubType.TagReplaceAny;
            // toTag is read only for the two replace sub-types; add and remove ignore it.
            if (replace) toTag = TagBiz.NormalizeTag(toTag);
            if (string.IsNullOrEmpty(tag) || (replace && string.IsNullOrEmpty(toTag)))
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, replace ? "toTag" : "tag"));

            // For a replace on selected rows the job data ends up as {"tag":..., "toTag":...,
            // "idList":[...]}; add and remove carry no toTag.
            var jobData = new JObject { ["tag"] = tag };
            if (replace) jobData["toTag"] = toTag;
            // RehydrateIdList turns the client's selection into ids using the caller's roles, user
            // id and translation id, and it finishes before the job is queued.
            if (selectedRequest != null)
                jobData["idList"] = JArray.FromObject(await selectedRequest.RehydrateIdList(ct, UserRolesFromContext.Roles(HttpContext.Items), log, UserIdFromContext.Id(HttpContext.Items), UserTranslationIdFromContext.Id(HttpContext.Items)));

            // Example: TagReplace on Customer from 'a' to 'b' gives "LT:BatchJob TagReplace
            // LT:Customer 'a' -> 'b' LT:User " followed by the user's name; add and remove have no
            // arrow part.
            string JobName = $"LT:BatchJob {subType} LT:{ayaType} '{tag}'{(replace ? $" -> '{toTag}'" : "")} LT:User {UserNameFromContext.Name(HttpContext.Items)}";
            OpsJob job = new OpsJob();
            job.Name = JobName;
            job.AType = ayaType;
            job.JobType = JobType.BatchCoreObjectOperation;
            job.SubType = subType;
            job.Exclusive = false;
            // JobInfo stores the job data as a JSON string.
            job.JobInfo = jobData.ToString();
            await JobsBiz.AddJobAsync(job);

            // The event is recorded against ServerJob with object id 0, using the job name as its
            // text.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, JobName), ct);
            // 202 Accepted carries the job's Guid so the client can look the job up; the reply
            // does not wait for the job to run.
            return Accepted(new JobIdReply<Guid>(job.GId));
        }
    }
}
