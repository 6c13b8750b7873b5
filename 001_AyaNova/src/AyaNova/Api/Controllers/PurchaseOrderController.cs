/*
 * Serves purchase order records through create, read, update and delete endpoints, plus two
 * read-only lists that help decide what to order from a vendor. The CRUD actions share one gate
 * sequence: a 503 when the server state is closed, a PurchaseOrderBiz built from the injected
 * context and HttpContext, and a role check for the operation. They then call into the biz, whose
 * null or false result sends its Errors list back to the client. The two list actions skip the biz
 * entirely, check read rights against AyaType.PurchaseOrder, and query database views on the
 * context directly, optionally narrowed to one vendor.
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
    [Route("api/v{version:apiVersion}/purchase-order")]
    [Produces("application/json")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class PurchaseOrderController : ControllerBase
    {
        /// <summary>
        /// Context handed to each biz call and, unlike in the CRUD actions, queried directly by the
        /// two vendor list actions.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<PurchaseOrderController> log;
        private readonly ApiServerState serverState;

        public PurchaseOrderController(AyContext dbcontext, ILogger<PurchaseOrderController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }





        // POST: api/PurchaseOrder
        [HttpPost]
        public async Task<IActionResult> PostPurchaseOrder([FromBody] PurchaseOrder newObject, Asp.Versioning.ApiVersion apiVersion)
        {
            // The closed-server check comes first in every action, ahead of the permission and
            // model checks.
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Biz init
            var biz = PurchaseOrderBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // The extra true argument is passed straight to the biz; a null result means the
            // create was rejected and biz.Errors explains why. The 201 Location header is built
            // from GetPurchaseOrder with the id and API version, both required by the versioned
            // route.
            var d = await biz.CreateAsync(newObject, true);
            if (d == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            else
                return CreatedAtAction(nameof(GetPurchaseOrder), new { id = d.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(d));
        }



        // GET: api/PurchaseOrder/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetPurchaseOrder([FromRoute] long id)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Biz init
            var biz = PurchaseOrderBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var d = await biz.GetAsync(id, true, true);
            // A missing record gives 404 with only the NOT_FOUND code.
            if (d == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));

            return Ok(ApiOkResponse.Response(d));
        }




        // PUT: api/PurchaseOrder/5
        [HttpPut]
        public async Task<IActionResult> PutPurchaseOrder([FromBody] PurchaseOrder updatedObject)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Biz init
            var biz = PurchaseOrderBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            var d = await biz.PutAsync(updatedObject);
            // On failure a CONCURRENCY_CONFLICT anywhere in the errors wins and yields 409, so a
            // stale Concurrency value is reported as a conflict rather than a plain 400. Unlike
            // the project update, success returns the whole updated record.
            if (d == null)
            {
                //concurrency exception must be checked first
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));

            }
            else
                return Ok(ApiOkResponse.Response(d));

        }

        //DELETE api/PurchaseOrder/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeletePurchaseOrder([FromRoute] long id)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Biz init
            var biz = PurchaseOrderBiz.GetBiz(ct, HttpContext);

            //Perms check
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A false result means nothing was deleted and biz.Errors holds the reasons; success
            // returns 204.
            bool bDeleted = await biz.DeleteAsync(id);
            if (!bDeleted)
                return BadRequest(new ApiErrorResponse(biz.Errors));
            else
                return NoContent();
        }







        //GET VIEWS
        /// <summary>
        /// Get all parts that need to be purchased due to some restock entity (customer/stock)
        /// restocking requirements
        /// </summary>
        /// <param name="vendorId">If vendorId given, only get for that vendor</param>
        [HttpGet("restock-by-vendor/{vendorId}")]
        public async Task<IActionResult> GetRestockByVendor([FromRoute] long? vendorId)
        {
            // Permission is checked against the PurchaseOrder type directly because no biz object
            // is built for these view queries.
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Perms check
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PurchaseOrder))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // With no vendor, every restock row is returned, ordered by RequiredQuantity ascending
            // so the smallest required quantities come first.
            if (vendorId == null)
            {
                var dt = await ct.ViewRestockRequired
                .OrderBy(z => z.RequiredQuantity)
                .ToListAsync();

                return Ok(ApiOkResponse.Response(dt));
            }
            else
            {
                // A row is kept when the vendor appears in any of its three supplier columns. For
                // example, a row with ManufacturerId 3 and WholesalerId 7 is returned for vendorId
                // 7 and also for vendorId 3.
                var dt = await ct.ViewRestockRequired
                .Where(z => (z.ManufacturerId == vendorId || z.WholesalerId == vendorId || z.AlternativeWholesalerId == vendorId))
                .OrderBy(z => z.RequiredQuantity)
                .ToListAsync();

                return Ok(ApiOkResponse.Response(dt));
            }
        }

        // This gets a list of all parts that have requests that have not been fulfilled yet
        // It's based on vendor
        /// <summary>
        /// Get all part requests that have not yet been fulfilled (associated with purchase order items that have been purchased)
        /// </summary>
        /// <param name="vendorId">If vendorId given, only get for that vendor</param>
        [HttpGet("requests-by-vendor/{vendorId}")]
        public async Task<IActionResult> GetRequestsByVendor([FromRoute] long? vendorId)
        {
            if (serverState.IsOpen == false)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Perms check
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.PurchaseOrder))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Without a vendor, the unfulfilled request view is returned whole and in whatever
            // order the database yields, since no OrderBy is applied.
            if (vendorId == null)
            {
                var dt = await ct.ViewUnfulfilledPartRequestList.ToListAsync();
                return Ok(ApiOkResponse.Response(dt));
            }
            else
            {
                // Only the two wholesaler columns are matched here, so a vendor that appears
                // solely as a manufacturer gets no rows from this list, unlike the restock list.
                var dt = await ct.ViewUnfulfilledPartRequestList
                .Where(z => (z.WholesalerId == vendorId || z.AltWholesalerId == vendorId))
                .ToListAsync();

                return Ok(ApiOkResponse.Response(dt));
            }

        }

    }//eoc
}//eons
