using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Customer CRUD plus lookups used by client forms. Each action checks server state first, then
    /// the caller's role, then the model.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/customer")]
    [Produces("application/json")]
    [Authorize]
    public class CustomerController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<CustomerController> log;
        private readonly ApiServerState serverState;

        public CustomerController(AyContext dbcontext, ILogger<CustomerController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        #region CORE

        /// <summary>
        /// Create a new Customer
        /// </summary>        
        /// <param name="newObject"></param>
        /// <returns></returns>
        // POST: api/v8.0/customer
        [HttpPost]
        public async Task<IActionResult> PostCustomer([FromBody] Customer newObject, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = CustomerBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var result = await biz.CreateAsync(newObject);
            // A null result means the business layer rejected the object; biz.Errors holds the
            // reasons.
            if (result == null) return BadRequest(new ApiErrorResponse(biz.Errors));

            // The route values include version because the route template contains it. Without it
            // the Location header for GetCustomer cannot be built.
            return CreatedAtAction(nameof(GetCustomer), new { id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        /// <summary>
        /// Get an existing customer 
        /// </summary>
        /// <remarks>
        /// This fetches a customer given the item's Id
        /// </remarks>
        /// <param name="id">item primary key Id</param>        
        /// <returns></returns>
        /// <response code="200">Item returned</response>
        /// <response code="404">Item was not found</response>
        // GET: api/v8.0/customer/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetCustomer([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = CustomerBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var result = await biz.GetAsync(id, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(result));
        }


        /// <summary>
        /// Update an existing customer 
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
        // PUT: api/v8.0/customer
        [HttpPut]
        public async Task<IActionResult> PutCustomer([FromBody] Customer updatedObject)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Here the model is validated before the role check, the reverse of the order used in
            // POST.
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            var biz = CustomerBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

            var result = await biz.PutAsync(updatedObject);

            if (result == null)
            {
                // A concurrency conflict gets 409 so the client can refetch and retry; every other
                // failure is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT)) return StatusCode(409, new ApiErrorResponse(biz.Errors));
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            // Only the new concurrency token is returned. The client must keep it and send it with
            // its next PUT.
            return Ok(ApiOkResponse.Response(new { ConcurrencyToken = result.Concurrency }));
        }

        /// <summary>
        /// Delete a customer
        /// </summary>
        /// <param name="id"></param>        
        /// <returns></returns>        
        /// <response code="400">API error</response>
        // DELETE: api/v8.0/customer/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteCustomer([FromRoute] long id)
        {
            if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));


            var biz = CustomerBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

            // Any false result from DeleteAsync becomes 400 with the business errors, never 404.
            if (await biz.DeleteAsync(id))
                return NoContent();

            return BadRequest(new ApiErrorResponse(biz.Errors));
        }


        #endregion  Core

        #region not core


		// Get: alert/{id}
		// called by: customer list context menu on item
		//         and 
		//         global alert event 
		// Returns a customer alert text only
		[HttpGet("alert/{id}")]
		public async Task<IActionResult> GetCustomerAlert([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

			// The role is checked against AyaType.Customer directly because this action builds no
			// biz object.
			if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Customer)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
			// Only AlertNotes is projected. An unknown id still returns 200, with a null payload.
			var info = await ct.Customer.AsNoTracking().Where(x => x.Id == id).Select(x => x.AlertNotes).FirstOrDefaultAsync();

			return Ok(ApiOkResponse.Response(info));
		}


		//Called by client: scheduler bench
		//
		/// <summary>
		/// Get a customer address
		/// </summary>
		/// <param name="id">Customer Id</param>
		/// <returns></returns>
		/// <response code="200">Item returned</response>
		/// <response code="404">Item was not found</response>
		/// <response code="400">Error with customer data</response>
		[HttpGet("address/{id}")]
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
		public async Task<IActionResult> GetCustomerBillToAddress([FromRoute] long id)
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
		{
			if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

			if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Customer)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			// An unknown customer id returns 404, unlike the alert endpoint.
			var cust = await ct.Customer.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
			if (cust == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
			HeadOffice ho = null;
			// The head office is read only when BillHeadOffice is set and HeadOfficeId has a
			// value. A missing head office row also leaves ho null.
			if (cust.BillHeadOffice)
			{
				if (cust.HeadOfficeId.HasValue)
					ho = await ct.HeadOffice.AsNoTracking().Where(x => x.Id == cust.HeadOfficeId).FirstOrDefaultAsync();
			}

			// HeadOfficePostalAddress is always present and falls back to six empty strings, so
			// the client never receives null for it. BillingAddress uses the Post* fields;
			// BillingAddressGeo uses the street fields and coordinates.
			return Ok(ApiOkResponse.Response(new
			{
				BillingAddress = new PostalAddressRecord(cust.Name, cust.PostAddress, cust.PostCity, cust.PostRegion, cust.PostCountry, cust.PostCode),
				BillingAddressGeo = new AddressRecord(cust.Name, cust.Address, cust.City, cust.Region, cust.Country, cust.AddressPostal, cust.Latitude, cust.Longitude),
				HeadOfficePostalAddress = ho != null ? new PostalAddressRecord(ho.Name, ho.PostAddress, ho.PostCity, ho.PostRegion, ho.PostCountry, ho.PostCode) : new PostalAddressRecord("", "", "", "", "", "")
			}));
		}



		//*********************** ACCOUNTING IMPORT ***
		// Get: accounting-list
		// client: import to accounting dlg form
		[HttpGet("accounting-list")]
		public async Task<IActionResult> GetAccountingList()
		{
			if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

			var biz = CustomerBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());
			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			// Only a null list gives 404; an empty list still returns 200.
			var list = await biz.GetNameIdActiveItemsAsync();
			if (list == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

			return Ok(ApiOkResponse.Response(list));
		}


		//*********************** CUSTOMER CONTACT ***************
		//
		// Get: contact-name-list/{id}
		// client: when selecting a customer to fill out the customer dropdown when selecting a contact
		// NOTE: The customer combo selection, is NOT used as criteria for the name list this is because the processing would have to be two steps and become in essence a different usage pattern because then the stored id of customerid would have to be updated after the lookup inthe combo which means invoking selection events etc.
		// Since it's not critical for contacts to appear in the context of only the selected customer I decided instead to do this on the primary customer management form
		//this task is called in a parallel await in the primary view retrieval
		[HttpGet("contact-name-list/{id}")]
		public async Task<IActionResult> GetContactNameList([FromRoute] long id)
		{
			if (!serverState.IsOpen) return StatusCode(StatusCodes.Status503ServiceUnavailable, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

			var biz = CustomerBiz.GetBiz(ct, HttpContext);
			if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());

			if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

			// Here id is the customer whose contact names are listed.
			var list = await biz.GetContactNameListAsync(id);
			if (list == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

			return Ok(ApiOkResponse.Response(list));
		}


		#endregion not core
	}
}
