/*
 * Exposes create, read, update and delete endpoints for Project records under a versioned,
 * authenticated route. Each action follows the same gatekeeping order. It first refuses with 503
 * when the server state is closed, then builds a ProjectBiz from the injected database context and
 * the current HttpContext. Next it checks the role for the matching operation against that biz's
 * type, and only then hands the work to the biz. The biz reports failure by returning null or
 * false and leaving its reasons in its Errors list, which the actions turn into 400, 404 or 409
 * responses.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using Asp.Versioning;
using System.Linq.Expressions;
namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/project")]
    [Produces("application/json")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class ProjectController : ControllerBase
    {
        /// <summary>
        /// Database context injected per request and passed into every ProjectBiz instance; the
        /// controller itself never queries it.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<ProjectController> log;
        /// <summary>
        /// Shared server state read at the top of every action so requests are turned away while
        /// the server is not open.
        /// </summary>
        private readonly ApiServerState serverState;

        public ProjectController(AyContext dbcontext, ILogger<ProjectController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }





        // POST: api/Project
        [HttpPost]
        public async Task<IActionResult> PostProject([FromBody] Project newObject, Asp.Versioning.ApiVersion apiVersion)
        {
            // The closed-server check runs before any biz or permission work, so a closed server
            // answers 503 even to callers who would lack the role.
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Biz init
            var biz = ProjectBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var d = await biz.CreateAsync(newObject);
            // A null result means creation was rejected and biz.Errors holds why; otherwise the
            // 201 response carries a Location built from GetProject's route, which needs both the
            // new id and the API version because the route template contains {version:apiVersion}.
            if (d == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            else
                return CreatedAtAction(nameof(GetProject), new { id = d.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(d));
        }



        // GET: api/Project/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetProject([FromRoute] long id)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Biz init
            var biz = ProjectBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var d = await biz.GetAsync(id, true);
            // A missing record gives 404 carrying only the NOT_FOUND code, with no field or
            // message.
            if (d == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));

            return Ok(ApiOkResponse.Response(d));
        }




        // PUT: api/Project/5
        [HttpPut]
        public async Task<IActionResult> PutProject([FromBody] Project updatedObject)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Here model validation comes before the permission check, the reverse of the POST and
            // GET actions, so an invalid body from a caller without modify rights gets 400 rather
            // than 403.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Biz init
            var biz = ProjectBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            var d = await biz.PutAsync(updatedObject);
            // If any error in the list has CONCURRENCY_CONFLICT the whole response becomes 409,
            // even when other validation errors are present; on success only the new Concurrency
            // value is returned so the client can send it with its next update.
            if (d == null)
            {
                //concurrency exception must be checked first
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));

            }
            else
                return Ok(ApiOkResponse.Response(new { d.Concurrency }));

        }

        //DELETE api/Project/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteProject([FromRoute] long id)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Biz init
            var biz = ProjectBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // DeleteAsync signals failure with false, and the reasons are read from biz.Errors;
            // success returns 204 with no body.
            bool bDeleted = await biz.DeleteAsync(id);
            if (!bDeleted)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            else
                return NoContent();
        }








    }//eoc
}//eons
