/*
 * Exposes create, read, update and delete for memos over HTTP. Every action first refuses with 503
 * while the shared server state is not open, then builds a MemoBiz from the database context and
 * the request, checks the caller's role for the biz type and the model state, and hands the work
 * to the biz. A null or false result from the biz becomes 400, 404 or 409, using biz.Errors.
 * Creating is the one action that fans out: a single request becomes one stored memo per
 * recipient.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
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
    /// Memos (internal messages between users): server-open check, role check on the Memo business type, then MemoBiz does the work.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/memo")]
    [Produces("application/json")]
    [Authorize]
    public class MemoController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<MemoController> log;
        /// <summary>
        /// Shared server state. Its IsOpen gate runs before any role or model check, so a closed
        /// server answers 503 even to callers who lack the role.
        /// </summary>
        private readonly ApiServerState serverState;
        public MemoController(AyContext dbcontext, ILogger<MemoController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostMemo([FromBody] MemoSend newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            MemoBiz biz = MemoBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            //one memo to each user listed, else to the memo's own ToId
            var toIds = newObject.Users.Where(z => z > 0).Distinct().ToList();
            if (toIds.Count == 0)
                toIds.Add(newObject.Memo.ToId);
            Memo result = null;
            foreach (var toId in toIds)
            {
                // The JSON round trip gives each recipient a fresh Memo, so setting ToId here, and
                // whatever CreateAsync writes into the object, stays with that one memo and does
                // not carry into the next.
                var m = JsonConvert.DeserializeObject<Memo>(JsonConvert.SerializeObject(newObject.Memo));
                m.ToId = toId;
                var created = await biz.CreateAsync(m);
                // The loop stops at the first failure with 400 and biz.Errors, and recipients
                // later in the list get no memo.
                if (created == null)
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                // Only the first created memo is kept for the answer: with recipients 5 and 7, the
                // Location header and body describe the memo to 5.
                result ??= created;
            }
            return CreatedAtAction(nameof(GetMemo), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        [HttpGet("{id}")]
        public async Task<IActionResult> GetMemo([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            MemoBiz biz = MemoBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.GetAsync(id, true);
            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut]
        public async Task<IActionResult> PutMemo([FromBody] Memo updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Unlike create and read, update checks the model state before building the biz and
            // checking the role, so a malformed body gets 400 even from a caller without modify
            // rights.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            MemoBiz biz = MemoBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.PutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict among the biz errors makes the answer 409, and any other
                // failure is 400. On success only the new Concurrency value goes back, not the
                // memo.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            return Ok(ApiOkResponse.Response(new { Concurrency = result.Concurrency }));
        }


        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteMemo([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            MemoBiz biz = MemoBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.DeleteAsync(id);
            // A false from DeleteAsync is always answered 400 with biz.Errors; this action has no
            // separate not-found answer.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }
    }
}
