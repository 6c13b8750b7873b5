/*
 * Reads and changes the server-wide state shared through ApiServerState. Both actions check only
 * the ServerState role, with no open-server gate. Both answer with the state, reason and lock flag
 * in force after the call.
 */
using System;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Server state (Open, OpsOnly, MigrateMode, Closed) as set by an operations admin, e.g. the v7
    /// migration sets MigrateMode and then Open. Answers in every state; the licence lock ignores changes.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/server-state")]
    [Produces("application/json")]
    [Authorize]
    public class ServerStateController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<ServerStateController> log;
        private readonly ApiServerState serverState;
        public ServerStateController(AyContext dbcontext, ILogger<ServerStateController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Body of POST server-state
        /// </summary>
        public class ServerStateParameter
        {
            /// <summary>
            /// ServerState is the name of the target state, parsed case-insensitively against
            /// ApiServerState.ServerState. Reason is free text saved for states other than Open.
            /// </summary>
            public string ServerState { get; set; }
            public string Reason { get; set; }
        }


        [HttpGet]
        public IActionResult GetServerState()
        {
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerState))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            return Ok(ApiOkResponse.Response(new { serverState = serverState.GetState().ToString(), reason = serverState.Reason, systemLocked = serverState.IsSystemLocked }));
        }


        [HttpPost]
        public IActionResult PostServerState([FromBody] ServerStateParameter state)
        {
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.ServerState))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // A null body, an unparseable name or UNKNOWN is answered 400, while "opsonly" and
            // "OpsOnly" both parse to OpsOnly.
            if (state == null || !Enum.TryParse(state.ServerState, true, out ApiServerState.ServerState newState) || newState == ApiServerState.ServerState.UNKNOWN)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "serverState", "Open, OpsOnly, MigrateMode or Closed"));

            // The change is logged with the caller's user id and reason before it is applied, so
            // it is logged even when the licence lock then ignores it.
            log.LogInformation($"Server state set to {newState} by user {UserIdFromContext.Id(HttpContext.Items)} {state.Reason}");
            // Open goes through SetOpen, which takes no reason. Other states pass the reason, and
            // a missing one is stored as an empty string.
            if (newState == ApiServerState.ServerState.Open)
                serverState.SetOpen();
            else
                serverState.SetState(newState, state.Reason ?? string.Empty);
            // The licence lock makes the change a no-op; the answer shows the state actually in force.
            return Ok(ApiOkResponse.Response(new { serverState = serverState.GetState().ToString(), reason = serverState.Reason, systemLocked = serverState.IsSystemLocked }));
        }
    }
}
