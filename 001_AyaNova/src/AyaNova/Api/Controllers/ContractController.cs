using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Contract CRUD. Every action answers 503 first when the server is not open, then checks the
    /// caller's role for biz.BizType.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/contract")]
    [Produces("application/json")]
    [Authorize]
    public class ContractController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<ContractController> log;
        private readonly ApiServerState serverState;
        public ContractController(AyContext dbcontext, ILogger<ContractController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        #region CORE

        /// <summary>
        /// Create a new Contract
        /// </summary>        
        /// <param name="newObject"></param>
        /// <returns></returns>
        // POST: api/v8.0/contract
        [HttpPost]
        public async Task<IActionResult> PostContract([FromBody] Contract newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = ContractBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
            // The model is validated after the create-role check, so an unauthorized caller gets
            // 403 even if the body is invalid.
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var result = await biz.CreateAsync(newObject);
            // A null result means the business layer rejected the contract; biz.Errors carries the
            // reasons back as 400.
            if (result == null) return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route values include version because the route template contains it; the
            // Location header then points at GetContract for the new id.
            return CreatedAtAction(nameof(GetContract), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        /// <summary>
        /// Get an existing contract 
        /// </summary>
        /// <remarks>
        /// This fetches a contract given the item's Id
        /// </remarks>
        /// <param name="id">item primary key Id</param>        
        /// <returns></returns>
        /// <response code="200">Item returned</response>
        /// <response code="404">Item was not found</response>
        // GET: api/v8.0/contract/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetContract([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = ContractBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

// Calls GetAsync with three arguments, unlike customer's two. A null result is reported as 404.
var result = await biz.GetAsync(id, true, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }


        /// <summary>
        /// Update an existing contract 
        /// </summary>
        /// <remarks>
        /// The object will be updated using the properties provided
        /// Important: provide the update datestamp from the last fetch in *ConcurrencyToken field.
        /// If the update timestamp doesn't match what's in the database it means some other user has modified the object and an error will be returned.
        /// </remarks>       
        /// <param name="updatedObject"></param>        
        /// <returns></returns>        
        /// <response code="200">Updated item</response>        
        /// <response code="400">API error</response>
        // PUT: api/v8.0/contract
        [HttpPut]
        public async Task<IActionResult> PutContract([FromBody] Contract updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // The model is validated before the role check here, the reverse of the order used in
            // PostContract.
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var biz = ContractBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.PutAsync(updatedObject);

            if (result == null)
            {
                // A concurrency conflict gets 409 so the client can refetch; any other rejection
                // is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT)) return StatusCode(409, new ApiErrorResponse(biz.Errors));
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Unlike the customer PUT, the whole updated contract is returned, so the client takes
            // the new concurrency value from it.
            return Ok(ApiOkResponse.Response(result));
        }

		/// <summary>
		/// Delete a contract
		/// </summary>
		/// <param name="id"></param>        
		/// <returns></returns>        
		/// <response code="400">API error</response>
		// DELETE: api/v8.0/contract/5
		[HttpDelete("{id}")]
        public async Task<IActionResult> DeleteContract([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));


            var biz = ContractBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

            if (await biz.DeleteAsync(id))
                return NoContent();

            // Any false result from DeleteAsync is returned as 400 with the business errors, never
            // 404.
            return BadRequest(new ApiErrorResponse(biz.Errors));
        }

        #endregion  CORE
    }
}
