/*
 * Serves an HTTP API under api/v{version}/part-inventory with only two actions: posting a new part
 * inventory entry and reading one by id. Both answer 503 while ApiServerState is not open, then
 * check the caller's role for the PartInventoryBiz type before any work. Creation takes a
 * dtPartInventory body rather than a PartInventory and hands it to PartInventoryBiz, which returns
 * null on failure with the reasons in biz.Errors.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using Asp.Versioning;
namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/part-inventory")]
    [Produces("application/json")]
    [Authorize]
    public class PartInventoryController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<PartInventoryController> log;
        private readonly ApiServerState serverState;

        public PartInventoryController(AyContext dbcontext, ILogger<PartInventoryController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        [HttpPost]
        public async Task<IActionResult> PostPartInventory([FromBody] dtPartInventory newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            PartInventoryBiz biz = PartInventoryBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // On success the 201 response's Location points at GetPartInventory, using the new
            // entry's Id and the request's API version to fill the versioned route.
            var newItem = await biz.CreateAsync(newObject);
            if (newItem == null) return BadRequest(new ApiErrorResponse(biz.Errors));
            return CreatedAtAction(nameof(GetPartInventory), new
            {
                id = newItem.Id,
                version = apiVersion.ToString()
            }, new ApiCreatedResponse(newItem));

        }

        //get
        [HttpGet("{id}")]
        public async Task<IActionResult> GetPartInventory([FromRoute] long id)
        {
            if (!serverState.IsOpen) return this.StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            PartInventoryBiz biz = PartInventoryBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse()); }
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // A null result from GetAsync answers 404 NOT_FOUND; otherwise the entry is wrapped in
            // the standard OK response.
            var o = await biz.GetAsync(id, true);
            if (o == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(o));
        }
    }//eoc
}//eons
