/*
 * Serves the user-account REST endpoints: fetch, update, create and delete one account, list
 * inside staff, list the contacts of a customer or head office, and answer two yes-or-no questions
 * about an account or the caller. Every action first checks the shared server state; some actions
 * let caller id 1 through even when the server is not open. Role checks read the caller's roles
 * from HttpContext.Items through Authorized. Single-record work goes through a UserBiz built per
 * request, whose Errors list becomes a 400 or 409 response. The list and lookup actions query the
 * AyContext directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Asp.Versioning;
using AyaNova.Util;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// USER
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/user")]
    [Produces("application/json")]
    [Authorize]
    public class UserController : ControllerBase
    {
        /// <summary>
        /// Injected per request and passed to each UserBiz the actions create, so the controller's
        /// own queries and the biz layer use the same context.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<UserController> log;
        /// <summary>
        /// Read at the top of every action, before any role check, so a closed server answers 503
        /// even to callers who lack the role.
        /// </summary>
        private readonly ApiServerState serverState;


        public UserController(AyContext dbcontext, ILogger<UserController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // GET: api/User/5
        /// <summary>
        /// Fetch item for human user (customer or user)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetUser([FromRoute]long id)
        {
            //SERVER STATE
            //Allow root through always regardless of server state
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            // Created before the role checks; it only does work once GetForPublicAsync is called
            // after those checks pass.
            var biz = UserBiz.GetBiz(ct, HttpContext);

            // Full read on Customer covers outside users and full read on User covers inside
            // users; which of the two applies is only known after the record is loaded.
            bool AllowedOutsideUser = Authorized.HasReadFullRole(HttpContext.Items, AyaType.Customer);
            bool AllowedInsideUser = Authorized.HasReadFullRole(HttpContext.Items, AyaType.User);

            // Early rejection when the caller holds neither role, so no database read happens for
            // them.
            if (!AllowedOutsideUser && !AllowedInsideUser) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result here means no record with that id, answered with 404 below.
            var dt = await biz.GetForPublicAsync(id, true);

            if (dt == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            // Second check against the loaded record: a caller with full read on Customer only,
            // asking for an inside user, has AllowedInsideUser false and IsOutsideUser false, so
            // the next line returns 403.
            if (dt.IsOutsideUser && !AllowedOutsideUser) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            if (!dt.IsOutsideUser && !AllowedInsideUser) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            return Ok(ApiOkResponse.Response(dt));
        }

        /// <summary>
        /// Update an inside user
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <param name="updatedObject"></param>
        /// <returns></returns>
        [HttpPut]
        public async Task<IActionResult> PutUser([FromBody]User updatedObject)
        {
            //SERVER STATE
            //Allow root through always regardless of server state
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = UserBiz.GetBiz(ct, HttpContext);           
            // Either modify role is enough here; unlike GetUser, the controller does not compare
            // the role with the kind of user being updated, so any narrower rule rests with
            // PutAsync.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.User) && !Authorized.HasModifyRole(HttpContext.Items, AyaType.Customer)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
 
            //Update action 
            var dt = await biz.PutAsync(updatedObject);

            // PutAsync signals failure with null and leaves the reasons in biz.Errors.
            if (dt == null)
            {
                // A concurrency conflict is reported as 409 so callers can tell a stale
                // concurrency value apart from validation errors, which get 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));

                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            // Only the new concurrency value is returned, which is the value the caller needs for
            // its next PUT of this record.
            return Ok(ApiOkResponse.Response(new { Concurrency = dt.Concurrency }));
        }

        /// <summary>
        /// Create a user or customer
        /// </summary>
        /// <param name="inObj"></param>
        /// <param name="apiVersion"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> PostUser([FromBody] User inObj, Asp.Versioning.ApiVersion apiVersion)
        {
            //SERVER STATE
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            var biz = UserBiz.GetBiz(ct, HttpContext);

            // Unlike the update and delete actions, creation has no exception for caller id 1 when
            // the server is closed; the check above returns 503 for everyone.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.User) && !Authorized.HasCreateRole(HttpContext.Items, AyaType.Customer)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var dt = await biz.CreateAsync(inObj);

            // CreateAsync returns null on failure with the reasons in biz.Errors; all such
            // failures become 400 here, including any conflict.
            if (dt == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // CreatedAtAction builds the Location header from GetUser's route, using the new id
            // and the version the request came in on; for example, id 42 on version 8.0 gives
            // api/v8.0/user/42.
            return CreatedAtAction(nameof(GetUser), new { id = dt.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(dt));
        }

        /// <summary>
        /// Delete any user account including customer accoiunts
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteUser([FromRoute] long id)
        {
            //SERVER STATE
            //Allow root through always regardless of server state
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = UserBiz.GetBiz(ct, HttpContext);          
            if(!Authorized.HasDeleteRole(HttpContext.Items, AyaType.User) && !Authorized.HasDeleteRole(HttpContext.Items, AyaType.Customer)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // A false result means the delete did not happen and biz.Errors says why; success
            // returns 204 with no body.
            var success = await biz.DeleteAsync(id, null);
            if (!success)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return NoContent();
        }

        /// <summary>
        /// List all inside or head office users (no customer/headoffice types)
        /// </summary>
        /// <returns></returns>
        [HttpGet("list")]
        public async Task<IActionResult> GetInsideUserList()
        {
            //SERVER STATE
            //Allow root through always regardless of server state
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.User)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Excludes both Customer and HeadOffice types, so what remains is inside staff; the
            // projection to dtUser limits the columns read, and there is no paging, so every
            // matching row is returned.
            var list = await ct.User.Where(z => z.UserType != UserType.Customer && z.UserType != UserType.HeadOffice)
               .Select(z => new dtUser()
               {
                   Id = z.Id,
                   Active = z.Active,
                   Name = z.Name,
                   Roles = z.Roles,
                   UserType = z.UserType,
                   EmployeeNumber = z.EmployeeNumber,
                   LastLogin = z.LastLogin
               }).ToListAsync();


            return Ok(ApiOkResponse.Response(list));
        }


        /// <summary>
        /// List all contacts of type customer in all customers given
        /// </summary>
        /// <included>
        /// ID, name, email, phone1, phone2, phone3, userType, lastLogin
        /// </included>
        /// <returns></returns>
        [HttpGet("customer-contacts/{customerId}")]
        public async Task<IActionResult> GetCustomerContactList(long customerId)
        {
            //SERVER STATE
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Customer)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Matches only contacts of type Customer whose CustomerId equals the route value; an
            // unknown customer id gives an empty list rather than 404.
            var allContacts = ct.User.Include(o => o.UserOptions).Where(z => z.UserType == UserType.Customer && z.CustomerId == customerId);

            // The anonymous projection pulls email and phone fields from the related UserOptions
            // row alongside the user's own fields.
            var contacts = await allContacts.Select(z => new
            {
                z.Id,
                z.Active,
                z.Name,
                z.UserType,
                z.LastLogin,
                z.UserOptions.EmailAddress,
                z.UserOptions.Phone1,
                z.UserOptions.Phone2,
                z.UserOptions.Phone3
            }).ToListAsync();

            return Ok(ApiOkResponse.Response(contacts));
        }

        /// <summary>
        /// List all contacts of type headoffice in all head offices given
        /// </summary>
        /// <included>
        /// ID, name, email, phone1, phone2, phone3, userType, lastLogin
        /// </included>
        /// <returns></returns>
        [HttpGet("head-office-contacts/{headofficeId}")]
        public async Task<IActionResult> GetHeadOfficeContactList(long headofficeId)
        {
            //SERVER STATE
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));

            // Guarded by full read on HeadOffice, not on User or Customer, mirroring the
            // customer-contacts action above.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.HeadOffice)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Filters on both type and HeadOfficeId, so a customer contact that also carries a
            // head office id is not listed here.
            var allContacts = ct.User.Include(o => o.UserOptions).Where(z => z.UserType == UserType.HeadOffice && z.HeadOfficeId == headofficeId);

            var contacts = await allContacts.Select(z => new
            {
                z.Id,
                z.Active,
                z.Name,
                z.UserType,
                z.LastLogin,
                z.UserOptions.EmailAddress,
                z.UserOptions.Phone1,
                z.UserOptions.Phone2,
                z.UserOptions.Phone3
            }).ToListAsync();

            return Ok(ApiOkResponse.Response(contacts));
        }

        /// <summary>
        /// Returns if a human id is inside or outside
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("inside-type/{id}")]
        public async Task<IActionResult> GetInsideStatus(long id)
        {
            //SERVER STATE
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            // Needs only the select role, a lower bar than the full-read roles the other read
            // actions require, because only a boolean about the account comes back.
            if (!Authorized.HasSelectRole(HttpContext.Items, AyaType.User)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Loads the whole user row just to read UserType; a missing id gives 404 below.
            var result = await ct.User.FirstOrDefaultAsync(z => z.Id == id);

            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            // Returns true for inside users; for example, a record of type Customer or HeadOffice
            // yields false.
            return Ok(ApiOkResponse.Response(result.UserType != UserType.Customer && result.UserType != UserType.HeadOffice));
        }


        /// <summary>
        /// Returns true if the currently logged in user is the root Administrator user account, otherwise false
        /// </summary>
        /// <returns></returns>
        [HttpGet("amsu")]
        public ActionResult GetAMSU()
        {
            //SERVER STATE
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, reason: serverState.Reason));
            // Decided purely from the caller's id in HttpContext.Items with no database read; id 1
            // is the same id the other actions let through when the server is not open.
            return Ok(ApiOkResponse.Response(UserIdFromContext.Id(HttpContext.Items) == 1));
        }
    }
}
