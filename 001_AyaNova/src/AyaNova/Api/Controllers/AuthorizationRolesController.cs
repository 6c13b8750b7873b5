/*
 * Serves the fixed role table held in BizRoles.roles to any authenticated caller through a single
 * GET endpoint, either as the object itself or, when AsJson is true, as a pre-serialized JSON
 * string.
 */
using AyaNova.Util;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Asp.Versioning;
using AyaNova.Models;
using Newtonsoft.Json;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/authorization-roles")]
    [Produces("application/json")]
    [Authorize]
    public class AuthorizationRolesController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<AuthorizationRolesController> log;
        private readonly ApiServerState serverState;
        public AuthorizationRolesController(AyContext dbcontext, ILogger<AuthorizationRolesController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        //GET ALL ROLES 
        // GET: api/v8/authorization-roles/list
        [HttpGet("list")]
        public ActionResult GetRoles([FromQuery] bool AsJson = false)
        {
            // Every request is refused with 503 and the server's reason unless the server state is
            // open.
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (AsJson)
            {
                // With AsJson the payload is one compact string produced by Newtonsoft, so the
                // client receives JSON text inside the response envelope and must parse it a
                // second time.
                return Ok(ApiOkResponse.Response(JsonConvert.SerializeObject(BizRoles.roles, Formatting.None)));
            }
            else
            {
                return Ok(ApiOkResponse.Response(BizRoles.roles));
            }
        }
    }
}
