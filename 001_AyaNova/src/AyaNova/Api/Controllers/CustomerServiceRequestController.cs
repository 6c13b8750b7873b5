/*
 * Serves the HTTP create, read, update and delete endpoints for customer service requests under
 * the csr route. Each action first returns 503 when the server state is not open. It then builds a
 * CustomerServiceRequestBiz from the database context and the HttpContext, checks the caller's
 * role for that biz type, and hands the work to the biz object. The biz object reports failure by
 * returning null or false and filling its Errors list, which the actions turn into 400, 404 or 409
 * responses. Post and Get check roles before model validation, while Put and Delete validate the
 * model first.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// CustomerServiceRequest controller
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/csr")]
    [Produces("application/json")]
    [Authorize]
    public class CustomerServiceRequestController : ControllerBase
    {
        /// <summary>
        /// The request's database context; each action passes it to the biz object it creates.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<CustomerServiceRequestController> log;
        private readonly ApiServerState serverState;
        public CustomerServiceRequestController(AyContext dbcontext, ILogger<CustomerServiceRequestController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        #region REST Methods

        // POST api/<controller>
        [HttpPost]
        public async Task<IActionResult> PostCustomerServiceRequest([FromBody] CustomerServiceRequest newObject, ApiVersion apiVersion)
        {
            // This comes first so that a closed server does no authorization or database work, and
            // the caller gets the server's own error code and reason.
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //create a business object passing identity context that's done with HttpContext now in .NET 5
            var biz = CustomerServiceRequestBiz.GetBiz(ct, HttpContext);

            //Check authorization
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());



            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // A null result means the biz layer rejected the object, and the reasons are in
            // biz.Errors.
            var o = await biz.CreateAsync(newObject);
            if (o == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));



            // Returns 201 with a Location header built from the Get action. The version value is
            // needed because the route template contains the api version.
            return CreatedAtAction(nameof(GetCustomerServiceRequest), new { id = o.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(o));
        }



        // GET: api/<controller>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetCustomerServiceRequest([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = CustomerServiceRequestBiz.GetBiz(ct, HttpContext);
            //Check authorization (read access)
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // A null result is reported as 404, so an unknown id never surfaces as an exception.
            var o = await biz.GetAsync(id, true);
            if (o == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(o));
        }




        // PUT api/<controller>/5
        [HttpPut]  //NOTE::  api/objectname plus a json serialized object of type objectname in the raw body
        public async Task<IActionResult> PutCustomerServiceRequest([FromBody] CustomerServiceRequest updatedObject)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = CustomerServiceRequestBiz.GetBiz(ct, HttpContext);

            //Check authorization
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A null result means the update failed, and biz.Errors holds the reason.
            var o = await biz.PutAsync(updatedObject);

            if (o == null)
            {
                // A concurrency conflict becomes 409, which lets the client tell a stale copy
                // apart from invalid data. Any other error becomes 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the new Concurrency value is returned, not the whole record.
            return Ok(ApiOkResponse.Response(new { Concurrency = o.Concurrency }));

        }

        [HttpDelete("{id}")] //NOTE the route "route" allows multiple slashes - I find it odd but hey... so be careful here to specify eg: api/{id} rather than api/{thing2delete}/{id}
        public async Task<IActionResult> DeleteCustomerServiceRequest([FromRoute] long id)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = CustomerServiceRequestBiz.GetBiz(ct, HttpContext);

            //Check authorization
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());



            // False means the delete was refused, and the reasons are in biz.Errors. Success
            // returns 204 with no body.
            var result = await biz.DeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();
        }

        #endregion rest methods


    }


}
