using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Newtonsoft.Json;
using Asp.Versioning;


namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/tax-code")]
    [Produces("application/json")]
    [Authorize]
    public class TaxCodeController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<TaxCodeController> log;

        //STANDARD API SERVER STATE DECLARE
        private readonly ApiServerState serverState;

        public TaxCodeController(AyContext dbcontext, ILogger<TaxCodeController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;

        }

        // POST: api/TaxCode
        [HttpPost]
        public async Task<IActionResult> PostTaxCode([FromBody] TaxCode newObject, ApiVersion apiVersion)
        {
            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = TaxCodeBiz.GetBiz(ct, HttpContext);
            //Role based AUTH
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // CreateAsync returns null when validation fails; the reasons are then in biz.Errors
            // and go back as a 400.
            var newModelObject = await biz.CreateAsync(newObject);
            if (newModelObject == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The Location header points at GetTaxCode for the new record and carries the API
            // version the request came in on, because the route template needs both to build the
            // link.
            return CreatedAtAction(nameof(GetTaxCode), new { id = newModelObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(newModelObject));
        }




        // GET: api/TaxCode/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetTaxCode([FromRoute] long id)
        {
            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = TaxCodeBiz.GetBiz(ct, HttpContext);

            //Role based authorization (see biz obj for how this varies from default Authorized.HasReadRole)
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            //get with tag string for client editing
            var dbObject = await biz.GetAsync(id, true);
            // A missing id and an id the biz layer will not return both come back as 404.
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(dbObject));
        }


        // PUT: api/TaxCode
        [HttpPut]
        public async Task<IActionResult> PutTaxCode([FromBody] TaxCode updatedObject)
        {
            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The model state is checked before the biz object is created, so a malformed body is
            // refused before any role lookup.
            var biz = TaxCodeBiz.GetBiz(ct, HttpContext);
            //Role based AUTH
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // PutAsync returns null on failure; a concurrency conflict in its errors turns into
            // 409, and any other error turns into 400.
            var dbObject = await biz.PutAsync(updatedObject);
            if (dbObject == null)
            {
                //OR Return Conflict (409) if concurrency check failed else unprocessable entity (422)
                if (biz.Errors.Exists(e => e.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            //return 200 OK plus concurrency token only
            return Ok(ApiOkResponse.Response(new { Concurrency = dbObject.Concurrency }));
        }

        // DELETE: api/TaxCode/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteTaxCode([FromRoute] long id)
        {
            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var biz = TaxCodeBiz.GetBiz(ct, HttpContext);
            //Role based AUTH
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }


            // DeleteAsync reports failure as false, and the reasons are in biz.Errors; a missing
            // id also ends up as 400 here, not 404.
            var success = await biz.DeleteAsync(id);
            if (!success)
            {
                // Delete failures are sent back as 400 with the biz errors, not as a conflict.
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            //standard response is 204, no content returned obviously
            return NoContent();
        }
    }
}
