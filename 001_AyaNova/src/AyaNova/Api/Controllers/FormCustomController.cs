/*
 * Reads and saves form customisation templates by form key. Both actions answer 503 when the
 * server isn't open and check the caller's role on FormCustomBiz's type. The Biz does the lookup
 * or the save and reports failures through its Errors list.
 */
using System.Threading.Tasks;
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
    /// Form customisation templates (which optional fields show, custom field types), one per form key.
    /// GET creates an empty template for a customizable form key on first use.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/form-custom")]
    [Produces("application/json")]
    [Authorize]
    public class FormCustomController : ControllerBase
    {
        /// <summary>
        /// Context handed to FormCustomBiz.GetBiz in both actions.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<FormCustomController> log;
        private readonly ApiServerState serverState;
        public FormCustomController(AyContext dbcontext, ILogger<FormCustomController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpGet("{formKey}")]
        public async Task<IActionResult> GetFormCustom([FromRoute] string formKey)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = FormCustomBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            // A null result is split in two: errors recorded in the Biz give 400 with those
            // errors, and no errors means no template, which gives 404.
            var result = await biz.GetAsync(formKey);
            if (result == null)
            {
                if (biz.HasErrors)
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }
            return Ok(ApiOkResponse.Response(result));
        }


        [HttpPut("{formKey}")]
        public async Task<IActionResult> PutFormCustom([FromRoute] string formKey, [FromBody] FormCustom updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Here the model state is checked before the role, the opposite order to GET.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = FormCustomBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());
            // The route key wins over the body: PUT form-custom/A with FormKey "B" in the body
            // saves the template for A.
            updatedObject.FormKey = formKey;
            var result = await biz.PutAsync(updatedObject);
            if (result == null)
            {
                // A concurrency conflict gives 409; any other Biz error gives 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the template's new Concurrency value is sent back.
            return Ok(ApiOkResponse.Response(new { Concurrency = result.Concurrency }));
        }
    }
}
