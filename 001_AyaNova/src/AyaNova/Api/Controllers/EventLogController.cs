/*
 * Reads event history through EventLogProcessor, either for one object or for everything one user
 * did. It also lets a caller with modify rights replace an object's history with given created and
 * modified entries. Every action answers 503 when the server is closed and 400 on an invalid
 * model, then checks roles before calling the processor with the database context. The nested
 * classes carry the query options, the v7 body, and the log and item shapes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// History of events (created, modified, deleted, ...) for one object or done by one user, and
    /// the rewrite of an object's history for data migrated from v7.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/event-log")]
    [Produces("application/json")]
    [Authorize]
    public class EventLogController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<EventLogController> log;
        private readonly ApiServerState serverState;

        public EventLogController(AyContext dbcontext, ILogger<EventLogController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Event log of one object, newest first; needs full read rights on the object's type
        /// </summary>
        [HttpGet("objectlog")]
        public async Task<IActionResult> GetObjectLog([FromQuery] EventLogOptions opt)
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Validation runs before the role check because that check reads opt.AyaType from the
            // bound query.
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            if (!Authorized.HasReadFullRole(HttpContext.Items, opt.AyaType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            var ret = await EventLogProcessor.GetLogForObjectAsync(opt, UserTranslationIdFromContext.Id(HttpContext.Items), ct);
            return Ok(ApiOkResponse.Response(ret));
        }

        /// <summary>
        /// Events done by one user, newest first; users may always read their own
        /// </summary>
        [HttpGet("userlog")]
        public async Task<IActionResult> GetUserLog([FromQuery] UserEventLogOptions opt)
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // Reading your own log needs no User rights. A user with id 5 asking for UserId 5
            // passes; asking for UserId 7 needs full read rights on the User type, otherwise the
            // reply is 403.
            if (opt.UserId != UserIdFromContext.Id(HttpContext.Items) && !Authorized.HasReadFullRole(HttpContext.Items, AyaType.User))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            var ret = await EventLogProcessor.GetLogForUserAsync(opt, UserTranslationIdFromContext.Id(HttpContext.Items), ct);
            return Ok(ApiOkResponse.Response(ret));
        }

        /// <summary>
        /// Replaces an object's log with a created and a modified event at the given times and
        /// users (v7 data carries no log of its own)
        /// </summary>
        [HttpPost("v7")]
        public async Task<IActionResult> PostV7Modify([FromBody] V7Event ev)
        {
            if (serverState.IsClosed) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // Modify rights are checked on the type named in the body, so the caller must be able
            // to modify that kind of object.
            if (!Authorized.HasModifyRole(HttpContext.Items, ev.AyaType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            // The rewrite returns nothing; success is 204.
            await EventLogProcessor.V7_Modify_LogAsync(ev, ct);
            return NoContent();
        }

        /// <summary>
        /// Object log query: which object, by type and id, plus an optional paging offset and limit
        /// passed on unchanged.
        /// </summary>
        public class EventLogOptions
        {
            public int? Offset { get; set; }
            public int? Limit { get; set; }
            [Required]
            public AyaType AyaType { get; set; }
            [Required]
            public long AyId { get; set; }
        }

        /// <summary>
        /// User log query; UserId is compared with the caller's own id in GetUserLog.
        /// </summary>
        public class UserEventLogOptions
        {
            public int? Offset { get; set; }
            public int? Limit { get; set; }
            [Required]
            public long UserId { get; set; }
        }

        /// <summary>
        /// Shape of an object's log: a name and an array of events.
        /// </summary>
        public class ObjectEventLog
        {
            public string Name { get; set; }
            public ObjectEventLogItem[] Events { get; set; }
        }

        /// <summary>
        /// One event of an object's log: its date, the acting user's id and the event kind.
        /// </summary>
        public class ObjectEventLogItem
        {
            public DateTime Date { get; set; }
            public long UserId { get; set; }
            public AyaEvent Event { get; set; }
            public string Textra { get; set; }
            //name of the user who did it
            public string Name { get; set; }
        }

        /// <summary>
        /// Shape of a user's log: a name and an array of the events that user did.
        /// </summary>
        public class UserEventLog
        {
            public string Name { get; set; }
            public UserEventLogItem[] Events { get; set; }
        }

        /// <summary>
        /// One event done by a user, naming the object it touched by type and id.
        /// </summary>
        public class UserEventLogItem
        {
            public DateTime Date { get; set; }
            public AyaType AType { get; set; }
            public long ObjectId { get; set; }
            public AyaEvent Event { get; set; }
            public string Textra { get; set; }
            //name of the object acted on
            public string Name { get; set; }
        }

        /// <summary>
        /// Body of the v7 rewrite: the object by type and id, and the user ids and times for its
        /// created and modified entries; only the type and id are marked required.
        /// </summary>
        public class V7Event
        {
            [Required]
            public AyaType AyaType { get; set; }
            [Required]
            public long AyId { get; set; }
            public long Creator { get; set; }
            public long Modifier { get; set; }
            public DateTime Created { get; set; }
            public DateTime Modified { get; set; }
        }
    }
}
