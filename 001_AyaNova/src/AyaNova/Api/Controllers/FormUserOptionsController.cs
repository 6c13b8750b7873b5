/*
 * Exposes create-or-update, read and delete of per-user form options, each addressed by a form key
 * in the route. Every action first refuses with 503 while the server state is not open, then
 * builds a FormUserOptionsBiz from the request's database context and HttpContext, checks the
 * caller's role against that biz object's BizType, and hands the real work to it. Biz methods
 * report failure through a null or false return, and their Errors list becomes the 400 body.
 * Delete validates model state before building the biz object; Post and Get check the role first.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/form-user-options")]
    [Produces("application/json")]
    [Authorize]
    public class FormUserOptionsController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<FormUserOptionsController> log;
        /// <summary>
        /// Shared server state read at the top of every action, so a server that is not open
        /// answers 503 before any role check or database access.
        /// </summary>
        private readonly ApiServerState serverState;
        public FormUserOptionsController(AyContext dbcontext, ILogger<FormUserOptionsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        [HttpPost]
        public async Task<IActionResult> PostFormUserOptions([FromBody] FormUserOptions newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = FormUserOptionsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // UpsertAsync yields null on failure, with the reasons left in biz.Errors.
            var ret = await biz.UpsertAsync(newObject);
            if (ret == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            // The Location header is built from the saved record's FormKey and the request's API
            // version, which fill the two route segments of GetFormUserOptions.
            return CreatedAtAction(nameof(GetFormUserOptions), new { formKey = ret.FormKey, version = apiVersion.ToString() }, new ApiCreatedResponse(ret));
        }
        [HttpGet]
        [Route("{formKey}")]
        public async Task<IActionResult> GetFormUserOptions([FromRoute] string formKey)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = FormUserOptionsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var dbobject = await biz.GetAsync(formKey);
            // Whatever GetAsync returns is wrapped and sent with 200; this action has no separate
            // not-found branch.
            return Ok(ApiOkResponse.Response(dbobject));
        }
        [HttpDelete]
        [Route("{formKey}")]
        public async Task<IActionResult> DeleteFormUserOptions([FromRoute] string formKey)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            var biz = FormUserOptionsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());
            // DeleteAsync returns a bool; on success the reply is 204 with no body.
            var ret = await biz.DeleteAsync(formKey);
            if (!ret)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();
        }
    } //eoc
} //eons
