/*
 * Exposes HTTP endpoints for integration records under api/v{version}/integration, plus an
 * integration log. Records can be addressed two ways: by their Guid IntegrationAppId in the plain
 * routes, or by their numeric database id under by-dbid. The controller calls the GetAsync or
 * DeleteAsync overload that matches the id type. Every action rejects with 503 while the server
 * state is closed, builds an IntegrationBiz for the request, and checks the caller's role against
 * its BizType from HttpContext.Items. A null or false biz result is mapped to the biz Errors list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/integration")]
    [Produces("application/json")]
    [Authorize]
    public class IntegrationController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly Microsoft.Extensions.Logging.ILogger<IntegrationController> log;
        private readonly ApiServerState serverState;
        /// <summary>
        /// Dependencies arrive through the constructor from dependency injection. No biz object is
        /// kept between requests; each action builds its own.
        /// </summary>
        public IntegrationController(AyContext dbcontext, Microsoft.Extensions.Logging.ILogger<IntegrationController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostIntegration([FromBody] Integration newObject, ApiVersion apiVersion)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Create rights are checked before model validation here, so a caller without them
            // gets 403 even when the body is invalid.
            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.CreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            // The 201 Location header points at GetIntegration using the saved record's
            // IntegrationAppId as a string, so the link for a new record uses its Guid rather than
            // its database id.
            return CreatedAtAction(nameof(GetIntegration), new { integrationAppId = result.IntegrationAppId.ToString(), version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        /// <summary>
        /// This Guid route does not clash with the by-dbid and exists routes. A path such as
        /// integration/by-dbid/5 has two segments and can only match the by-dbid template, while
        /// integration/{guid} has one.
        /// </summary>
        [HttpGet("{integrationAppId}")]
        public async Task<IActionResult> GetIntegration(Guid integrationAppId)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Passing a Guid selects the lookup by IntegrationAppId, and a null result becomes a
            // 404 carrying NOT_FOUND.
            var result = await biz.GetAsync(integrationAppId);

            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpGet("by-dbid/{id}")]
        public async Task<IActionResult> GetIntegrationByDbId(long id)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // Passing the long id selects the lookup by database id; the response shape and the
            // 404 rule match the Guid lookup.
            var result = await biz.GetAsync(id);

            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut]
        public async Task<IActionResult> PutIntegration([FromBody] Integration updatedObject)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Validation runs before the biz object is built, so a malformed body returns 400
            // without any role check.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.PutAsync(updatedObject);

            // A CONCURRENCY_CONFLICT anywhere in Errors turns a failed update into 409; any other
            // failure is 400 with the same error list.
            if (result == null)
            {
                //Check for concurrenty conflict
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // The whole record returned by PutAsync is sent back, not only its concurrency value
            // as in the head office update.
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpDelete("{integrationAppId}")]
        public async Task<IActionResult> DeleteIntegration(Guid integrationAppId)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            // DeleteAsync returns false on failure, and its errors go back as 400; otherwise the
            // response is 204 with no body.
            var result = await biz.DeleteAsync(integrationAppId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }


        [HttpDelete("by-dbid/{id}")]
        public async Task<IActionResult> DeleteIntegrationByDbId(long id)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            // This delete follows the same contract as the Guid delete, but the record is chosen
            // by its database id.
            var result = await biz.DeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }


        [HttpGet("exists/{integrationAppId}")]
        public async Task<IActionResult> GetIntegrationExistance(Guid integrationAppId)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // The existence check answers with 200 whatever the outcome, carrying the value from
            // ExistsByIntegrationAppIdAsync, so a missing record is not a 404 here.
            var result = await biz.ExistsByIntegrationAppIdAsync(integrationAppId);

            return Ok(ApiOkResponse.Response(result));
        }

        [HttpPost("log")]
        public async Task<IActionResult> PostIntegrationLog([FromBody] NameIdItem logItem, ApiVersion apiVersion)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            // Writing a log entry needs create rights on the integration biz type, not a separate
            // log permission. A successful write returns 204 with nothing echoed back.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.LogAsync(logItem);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }

        [HttpGet("log/{id}")]
        public async Task<IActionResult> GetAllLogs([FromRoute] long id)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            IntegrationBiz biz = IntegrationBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // The route id goes straight to GetLogAsync. Once the checks above pass, its result is
            // returned with 200 without a null test, so this endpoint has no not-found case.
            var integrationLogs = await biz.GetLogAsync(id);
            return Ok(ApiOkResponse.Response(integrationLogs));
        }
    }
}
