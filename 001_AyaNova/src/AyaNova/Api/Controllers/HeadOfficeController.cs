/*
 * Exposes create, read, update and delete HTTP endpoints for head office records under
 * api/v{version}/head-office. Every action first rejects with 503 while the shared server state is
 * closed. It then builds a HeadOfficeBiz for the current request, checks the caller's role for
 * that biz type in HttpContext.Items, and hands the work to the biz object. A null or false result
 * from the biz object is treated as failure, and the biz Errors list is returned to the client.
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

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/head-office")]
    [Produces("application/json")]
    [Authorize]
    public class HeadOfficeController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly Microsoft.Extensions.Logging.ILogger<HeadOfficeController> log;
        private readonly ApiServerState serverState;
        /// <summary>
        /// The context, logger and server state come in through the constructor from dependency
        /// injection. No biz object is held in a field; each action builds its own from the
        /// context.
        /// </summary>
        public HeadOfficeController(AyContext dbcontext, Microsoft.Extensions.Logging.ILogger<HeadOfficeController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostHeadOffice([FromBody] HeadOffice newObject, ApiVersion apiVersion)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            HeadOfficeBiz biz = HeadOfficeBiz.GetBiz(ct, HttpContext);
            // The role check uses the BizType read from the biz object, so the biz object has to
            // be built before authorisation can run.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var result = await biz.CreateAsync(newObject);
            if (result == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            // Returns 201 with a Location header built from the GetHeadOffice route, taking id
            // from the saved record and version from the request. For example, id 12 under version
            // 8.0 gives api/v8.0/head-office/12.
            return CreatedAtAction(nameof(GetHeadOffice), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }


        [HttpGet("{id}")]
        public async Task<IActionResult> GetHeadOffice([FromRoute] long id)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            HeadOfficeBiz biz = HeadOfficeBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // The second argument to GetAsync is passed as true here, and a null result becomes a
            // 404 carrying NOT_FOUND.
            var result = await biz.GetAsync(id, true);

            if (result == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut]
        public async Task<IActionResult> PutHeadOffice([FromBody] HeadOffice updatedObject)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Unlike create and read, model validation runs before the biz object is built, so an
            // invalid body returns 400 even to a caller without modify rights.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            HeadOfficeBiz biz = HeadOfficeBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.PutAsync(updatedObject);

            // A failed update is split by error code: any CONCURRENCY_CONFLICT entry in Errors
            // gives 409, and any other failure returns the same errors as 400.
            if (result == null)
            {
                //Check for concurrency conflict
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // On success only the record's new Concurrency value is sent back, not the full
            // object.
            return Ok(ApiOkResponse.Response(new { Concurrency = result.Concurrency }));
        }


        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteHeadOffice([FromRoute] long id)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            HeadOfficeBiz biz = HeadOfficeBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            var result = await biz.DeleteAsync(id);
            // DeleteAsync reports success as a bool: false returns the biz errors as 400, and true
            // returns 204 with no body.
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }
    }
}
