using System.Linq;
using System.Threading.Tasks;
using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Quote
    /// </summary>
    /// <remarks>
    /// For ApiVersion 8.0
    /// </remarks>

    [ApiController]
    [ApiVersion("8.0")]
    [Produces("application/json")]
    [Route("api/v{version:apiVersion}/quote")]
    [Authorize]
    public class QuoteController : ControllerBase
    {
        /// <summary>
        /// Database context injected per request; every QuoteBiz in this controller is built on it,
        /// so all work in one request shares one context.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<QuoteController> log;
        /// <summary>
        /// Maintenance state. Every action checks it before anything else, so no business object is
        /// built and no query runs while the API is closed.
        /// </summary>
        private readonly ApiServerState serverState;

        /// <summary>
        /// Constructor gets services by dependency injection
        /// </summary>
        public QuoteController(AyContext dbcontext, ILogger<QuoteController> logger, ControllerHelpers.ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        #region Quote header
        /// <summary>
        /// Write quote
        /// </summary>
        /// <remarks>
        /// 
        /// Sample request body using only the required fields PLUS fields from the positional/optional group:
        /// 
        ///     {
        /// 	"Tags":["cool dude","art killer"],
        /// 	"CustomerContactId":1,
        /// 	"CustomerId":1
        ///     }
        /// </remarks>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost]
        public async Task<IActionResult> PostQuote([FromBody] Quote newObject, ApiVersion apiVersion)
        {
            // A closed server answers 503 with its own error code and reason. This comes before
            // the role check, so during maintenance even unauthorized callers get 503, not 403.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The business object is built before the role check because the header routes take
            // the checked type from biz.BizType, not from a fixed AyaType.
            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create rights on the quote type are the only gate here. Restricted users are not
            // excluded on header create, unlike header update and delete.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // Validation runs after the role check on create, so an unauthorized caller with a bad
            // body gets 403, not 400.
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // POST creates only the header. Any child items in the body fail the whole request
            // with 400, and nothing is created. Items, expenses, labor and other children go
            // through their own routes below, each after the header exists.
            if (newObject.Items.Count > 0)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order POST route accepts header only; POST Work order descendants separately"));
            }

            // A null result means the business layer refused the object; its reasons are in
            // biz.Errors and go back as 400.
            var result = await biz.QuoteCreateAsync(newObject, true);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // The route values must match GetQuote's parameter name (Id) and the versioned route
            // template, or the Location header cannot be built. The version comes from the request
            // so the link points to the same API version.
            return CreatedAtAction(nameof(GetQuote), new { Id = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        /// <summary>
        /// Get flat version of single object by unique id
        /// </summary>
        /// <remarks>
        /// Get a single Quote
        /// </remarks>
        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetQuote([FromRoute] long id)
        {
            // Reads are also blocked during maintenance so clients don't see data that may be
            // mid-change.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Reading a quote needs the full read role; there is no lighter read path in this
            // controller.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get it, use the "real" context here, meaning it's not for reporting or looking at the object only, but is for sending to api caller
            var result = await biz.QuoteGetAsync(id, true, true, false);
            // A null from the business layer on a read is reported as 404, not as a validation
            // failure.
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Update Quote header part only
        /// </summary>
        [HttpPut]
        public async Task<IActionResult> PutQuote([FromBody] Quote updatedObject)
        {
            // Update checks maintenance, then model validity, then the header-only rule, and only
            // then roles. An unauthorized caller with an invalid body therefore gets 400 before
            // 403.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Same header-only rule as POST: a PUT carrying items is rejected whole, and children
            // are updated on their own routes.
            if (updatedObject.Items.Count > 0)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "Work order PUT route accepts header only; PUT Work order descendants separately"));
            }

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Modify rights alone are not enough. Restricted-type users are always refused header
            // updates.
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // The business layer does its own concurrency check against the stored record; this
            // controller only maps the outcome.
            var result = await biz.QuotePutAsync(updatedObject);

            if (result == null)
            {
                // A concurrency conflict is reported as 409 so clients can tell a stale copy
                // (reload and retry) from a bad request. Any other failure is 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // On success the whole updated header is returned, including its new concurrency value
            // for the next update.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing Quote
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteQuote([FromRoute] long id)
        {
            // Delete checks maintenance and model state before building the business object or
            // checking roles.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // The delete role is checked against the fixed AyaType.Quote rather than biz.BizType,
            // and restricted-type users are always refused.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.Quote) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // False means the business layer refused the delete, for example because of
            // constraints or a missing record. Both go back as 400, not 404.
            var result = await biz.QuoteDeleteAsync(id);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // A successful delete returns 204 with no body.
            return NoContent();
        }


        /// <summary>
        /// Get ID for number
        /// </summary>
        /// <param name="number"></param>
        /// <response code="200">Ok</response>
        /// <response code="400">Serial number parameter must be an integer > 0 and found</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in number not found</response>
        [HttpGet("id-from-number/{number}")]
        public async Task<IActionResult> GetQuoteIdFromNumber([FromRoute] long number)
        {
            // This lookup has no business object. The role check uses AyaType.Quote directly, and
            // the query goes straight to the context.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Full read rights are needed even though only an Id is returned.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Quote))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));



            // AsNoTracking because only one column is read and nothing is saved.
            // SingleOrDefaultAsync gives 0 when no quote has this serial, and throws if more than
            // one does, so serials are expected to be unique.
            var result = await ct.Quote.AsNoTracking().Where(z => z.Serial == number).Select(z => z.Id).SingleOrDefaultAsync();
            // 0 is the default for a missing row, so an Id of 0 is treated as not found. A number
            // of 0 or less simply finds nothing and gets 404.
            if (result == 0) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            // The body is the bare Id wrapped in the standard OK response, not a quote object.
            return Ok(ApiOkResponse.Response(result));
        }

        #endregion //Quote header

        #region Quote state
        /// <summary>
        /// Add state
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("states")]
        public async Task<IActionResult> PostQuoteState([FromBody] QuoteState newObject, ApiVersion apiVersion)
        {
            // State routes follow the same pattern as the header: maintenance first, then roles,
            // then validation.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The business object is needed here for BizType and for the subcontractor flags.
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Besides create rights on the quote type, both kinds of subcontractor user are
            // refused, whatever their role.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result means the state was refused; the reasons are in biz.Errors.
            var result = await biz.StateCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // The route value key must match GetQuoteState's parameter name (QuoteStateId) for the
            // Location header to resolve.
            return CreatedAtAction(nameof(GetQuoteState), new { QuoteStateId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        /// <summary>
        /// Get single
        /// </summary>
        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("states/{QuoteStateId}")]
        public async Task<IActionResult> GetQuoteState([FromRoute] long QuoteStateId)
        {
            // State reads are blocked during maintenance like every other route.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Reading a state checks only full read rights on the quote type; no user-type flag is
            // checked here.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // The second argument is passed as true here, as on every single-record read in this
            // controller.
            var result = await biz.StateGetAsync(QuoteStateId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }
        #endregion //work order state

        #region Quote item
        /// <summary>
        /// Create an item
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items")]
        public async Task<IActionResult> PostQuoteItem([FromBody] QuoteItem newObject, ApiVersion apiVersion)
        {
            // The item routes check rights against AyaType.QuoteItem, not the quote type, so item
            // rights can differ from header rights.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot create items, even with the create role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItem) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // The new item names its parent quote in the body; the business layer decides whether
            // that parent is acceptable.
            var result = await biz.ItemCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemId must match GetQuoteItem's route parameter for CreatedAtAction to build
            // the link.
            return CreatedAtAction(nameof(GetQuoteItem), new { QuoteItemId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }

        /// <summary>
        /// Get single item
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/{QuoteItemId}")]
        public async Task<IActionResult> GetQuoteItem([FromRoute] long QuoteItemId)
        {
            // Maintenance check precedes the item read.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users are refused item reads as well as writes.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItem) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing item gives 404.
            var result = await biz.ItemGetAsync(QuoteItemId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        /// <summary>
        /// Update item
        /// </summary>
        [HttpPut("items/")]
        public async Task<IActionResult> PutQuoteItem([FromBody] QuoteItem updatedObject)
        {
            // On item update, validation runs before the role check, the reverse of the create
            // route.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Item modify rights plus the restricted-type exclusion, matching item create and
            // delete.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItem) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The business layer compares concurrency tokens; a mismatch shows up as a
            // CONCURRENCY_CONFLICT error.
            var result = await biz.ItemPutAsync(updatedObject);
            if (result == null)
            {
                // A stale copy gets 409; any other refusal gets 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            //return with whatever the new concurrency token is ...
            return Ok(ApiOkResponse.Response(new { result.Concurrency }));
        }

        /// <summary>
        /// Delete an existing item
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/{QuoteItemId}")]
        public async Task<IActionResult> DeleteQuoteItem([FromRoute] long QuoteItemId)
        {
            // Maintenance first, then validation, then roles, the same order as the other delete
            // routes.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Item delete refuses restricted-type users, matching item create, read and update.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItem) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // False from the business layer means the delete was refused; the details are in
            // biz.Errors.
            var result = await biz.ItemDeleteAsync(QuoteItemId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success, no body.
            return NoContent();
        }
        #endregion //Quote item

        #region Quote expense
        /// <summary>
        /// Create expense
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/expenses")]
        public async Task<IActionResult> PostQuoteItemExpense([FromBody] QuoteItemExpense newObject, ApiVersion apiVersion)
        {
            // Expense routes refuse subcontractor users of both kinds on every operation,
            // including reads. Restricted users who are not subcontractors are not refused by this
            // check.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create rights on the expense type are needed, and the user must not be either kind
            // of subcontractor.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused; the reasons go back as 400.
            var result = await biz.ExpenseCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemExpenseId must match GetQuoteItemExpense's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemExpense), new { QuoteItemExpenseId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single expense
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/expenses/{QuoteItemExpenseId}")]
        public async Task<IActionResult> GetQuoteItemExpense([FromRoute] long QuoteItemExpenseId)
        {
            // Expense reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Even read access to expenses is denied to both subcontractor kinds.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing expense gives 404.
            var result = await biz.ExpenseGetAsync(QuoteItemExpenseId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }




        /// <summary>
        /// Update expense
        /// </summary>
        [HttpPut("items/expenses")]
        public async Task<IActionResult> PutQuoteItemExpense([FromBody] QuoteItemExpense updatedObject)
        {
            // Validation runs before roles on expense update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Same subcontractor exclusion as the other expense routes.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // Concurrency is checked inside the business layer.
            var result = await biz.ExpensePutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, so clients can reload and retry.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated expense is returned, including its new concurrency value.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing expense
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/expenses/{QuoteItemExpenseId}")]
        public async Task<IActionResult> DeleteQuoteItemExpense([FromRoute] long QuoteItemExpenseId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Expense delete keeps the same subcontractor exclusion.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemExpense) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // Refusals come back as 400 with the business errors.
            var result = await biz.ExpenseDeleteAsync(QuoteItemExpenseId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //expense

        #region Quote labor
        /// <summary>
        /// Create labor
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/labors")]
        public async Task<IActionResult> PostQuoteItemLabor([FromBody] QuoteItemLabor newObject, ApiVersion apiVersion)
        {
            // Labor routes check only the role for the labor type; no user-type flag is checked on
            // any labor operation.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create rights on the labor type are the only gate.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemLabor))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused; the reasons are in biz.Errors.
            var result = await biz.LaborCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemLaborId must match GetQuoteItemLabor's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemLabor), new { QuoteItemLaborId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single labor
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/labors/{QuoteItemLaborId}")]
        public async Task<IActionResult> GetQuoteItemLabor([FromRoute] long QuoteItemLaborId)
        {
            // Labor reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only the full read role on the labor type is checked.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemLabor))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing labor record gives 404.
            var result = await biz.LaborGetAsync(QuoteItemLaborId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }




        /// <summary>
        /// Update labor
        /// </summary>
        [HttpPut("items/labors")]
        public async Task<IActionResult> PutQuoteItemLabor([FromBody] QuoteItemLabor updatedObject)
        {
            // Validation precedes the role check on labor update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only modify rights on the labor type are checked.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemLabor))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // Concurrency is handled by the business layer.
            var result = await biz.LaborPutAsync(updatedObject);
            if (result == null)
            {
                // Stale copies get 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated labor record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing labor
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/labors/{QuoteItemLaborId}")]
        public async Task<IActionResult> DeleteQuoteItemLabor([FromRoute] long QuoteItemLaborId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only delete rights on the labor type are checked.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemLabor))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.LaborDeleteAsync(QuoteItemLaborId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //labor

        #region Quote loan
        /// <summary>
        /// Create loan
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/loans")]
        public async Task<IActionResult> PostQuoteItemLoan([FromBody] QuoteItemLoan newObject, ApiVersion apiVersion)
        {
            // Loan writes refuse restricted-type users. Loan reads refuse only restricted
            // subcontractors.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Loan create needs create rights and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemLoan) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused.
            var result = await biz.LoanCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemLoanId must match GetQuoteItemLoan's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemLoan), new { QuoteItemLoanId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single loan
        /// </summary>
        /// <param name="QuoteItemLoanId"></param>
        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/loans/{QuoteItemLoanId}")]
        public async Task<IActionResult> GetQuoteItemLoan([FromRoute] long QuoteItemLoanId)
        {
            // Loan reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are refused loan reads; full subcontractors with the
            // read role get through.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemLoan) || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing loan gives 404.
            var result = await biz.LoanGetAsync(QuoteItemLoanId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }


        /// <summary>
        /// Update loan
        /// </summary>
        [HttpPut("items/loans")]
        public async Task<IActionResult> PutQuoteItemLoan([FromBody] QuoteItemLoan updatedObject)
        {
            // Validation runs before roles on loan update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot modify loans.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemLoan) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.LoanPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated loan is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing loan
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/loans/{QuoteItemLoanId}")]
        public async Task<IActionResult> DeleteQuoteItemLoan([FromRoute] long QuoteItemLoanId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete loans.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemLoan) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.LoanDeleteAsync(QuoteItemLoanId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //loan

        #region Quote outside service
        /// <summary>
        /// Create outside service
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/outside-services")]
        public async Task<IActionResult> PostQuoteItemOutsideService([FromBody] QuoteItemOutsideService newObject, ApiVersion apiVersion)
        {
            // Outside-service writes refuse restricted-type users. Reads refuse both subcontractor
            // kinds.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create needs the outside-service create role and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemOutsideService) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused.
            var result = await biz.OutsideServiceCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemOutsideServiceId must match the GET route's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemOutsideService), new { QuoteItemOutsideServiceId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single outside service
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/outside-services/{QuoteItemOutsideServiceId}")]
        public async Task<IActionResult> GetQuoteItemOutsideService([FromRoute] long QuoteItemOutsideServiceId)
        {
            // Outside-service reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Both kinds of subcontractor are refused reads here. This is stricter than the loan,
            // part and unit reads, which refuse only restricted subcontractors.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemOutsideService) || biz.UserIsSubContractorFull || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing record gives 404.
            var result = await biz.OutsideServiceGetAsync(QuoteItemOutsideServiceId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }




        /// <summary>
        /// Update outside service
        /// </summary>
        [HttpPut("items/outside-services")]
        public async Task<IActionResult> PutQuoteItemOutsideService([FromBody] QuoteItemOutsideService updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot modify outside services.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemOutsideService) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.OutsideServicePutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing outside service
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/outside-services/{QuoteItemOutsideServiceId}")]
        public async Task<IActionResult> DeleteQuoteItemOutsideService([FromRoute] long QuoteItemOutsideServiceId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete outside services.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemOutsideService) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.OutsideServiceDeleteAsync(QuoteItemOutsideServiceId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //outside service

        #region Quote Part
        /// <summary>
        /// Create part
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/parts")]
        public async Task<IActionResult> PostQuoteItemPart([FromBody] QuoteItemPart newObject, ApiVersion apiVersion)
        {
            // Part writes refuse restricted-type users. Part reads refuse only restricted
            // subcontractors.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create needs the part create role and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemPart) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // The business method is named CreatePartAsync, not PartCreateAsync like its siblings.
            // Null still means refused.
            var result = await biz.CreatePartAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemPartId must match GetQuoteItemPart's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemPart), new { QuoteItemPartId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single part
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/parts/{QuoteItemPartId}")]
        public async Task<IActionResult> GetQuoteItemPart([FromRoute] long QuoteItemPartId)
        {
            // Part reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are refused part reads.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemPart) || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing part gives 404.
            var result = await biz.PartGetAsync(QuoteItemPartId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }



        /// <summary>
        /// Update part
        /// </summary>
        [HttpPut("items/parts")]
        public async Task<IActionResult> PutQuoteItemPart([FromBody] QuoteItemPart updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot modify parts.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemPart) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.PartPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated part is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing Part
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/parts/{QuoteItemPartId}")]
        public async Task<IActionResult> DeleteQuoteItemPart([FromRoute] long QuoteItemPartId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete parts.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemPart) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.PartDeleteAsync(QuoteItemPartId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }


        #endregion //Part

        #region Quote scheduled users

        /// <summary>
        /// Create a scheduled user entry
        /// </summary>
        /// <remarks>
        /// This route creates a new scheduled user entry.
        /// 
        /// This route does not set the Assignment only the actual user assignment
        /// 
        /// </remarks>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">une or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/scheduled-users")]
        public async Task<IActionResult> PostQuoteItemScheduledUser([FromBody] QuoteItemScheduledUser newObject, ApiVersion apiVersion)
        {
            // Scheduled-user writes refuse restricted-type users. Reads check only the role.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create needs the create role and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemScheduledUser) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // Null means refused; the business layer validates the assignment.
            var result = await biz.ScheduledUserCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemScheduledUserId must match the GET route's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemScheduledUser), new { QuoteItemScheduledUserId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }





        /// <summary>
        /// Get single user assigned
        /// </summary>
        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/scheduled-users/{QuoteItemScheduledUserId}")]
        public async Task<IActionResult> GetQuoteItemScheduledUser([FromRoute] long QuoteItemScheduledUserId)
        {
            // Reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only the full read role is checked for scheduled-user reads.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemScheduledUser))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing record gives 404.
            var result = await biz.ScheduledUserGetAsync(QuoteItemScheduledUserId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Update user assigned record
        /// </summary>
        [HttpPut("items/scheduled-users")]
        public async Task<IActionResult> PutQuoteItemScheduledUser([FromBody] QuoteItemScheduledUser updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot modify scheduled users.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemScheduledUser) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.ScheduledUserPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing user assigned record
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/scheduled-users/{QuoteItemScheduledUserId}")]
        public async Task<IActionResult> DeleteQuoteItemScheduledUser([FromRoute] long QuoteItemScheduledUserId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete scheduled users.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemScheduledUser) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.ScheduledUserDeleteAsync(QuoteItemScheduledUserId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }

        #endregion //Quote scheduled users

        #region Quote Task
        /// <summary>
        /// Create Quote Task
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/tasks")]
        public async Task<IActionResult> PostQuoteItemTask([FromBody] QuoteItemTask newObject, ApiVersion apiVersion)
        {
            // Task create and delete refuse restricted-type users. Task read and update check only
            // the role.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create needs the task create role and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemTask) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused.
            var result = await biz.TaskCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemTaskId must match GetQuoteItemTask's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemTask), new { QuoteItemTaskId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single Task
        /// </summary>
        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/tasks/{QuoteItemTaskId}")]
        public async Task<IActionResult> GetQuoteItemTask([FromRoute] long QuoteItemTaskId)
        {
            // Reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only the full read role is checked.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemTask))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing task gives 404.
            var result = await biz.TaskGetAsync(QuoteItemTaskId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }



        /// <summary>
        /// Update Quote Task
        /// </summary>
        [HttpPut("items/tasks")]
        public async Task<IActionResult> PutQuoteItemTask([FromBody] QuoteItemTask updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only the modify role is checked on task update. Unlike task create and delete, no
            // user-type flag is checked.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemTask))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.TaskPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated task is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing Quote Task
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/tasks/{QuoteItemTaskId}")]
        public async Task<IActionResult> DeleteQuoteItemTask([FromRoute] long QuoteItemTaskId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete tasks.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemTask) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.TaskDeleteAsync(QuoteItemTaskId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //item task

        #region Quote travel
        /// <summary>
        /// Create travel
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/travels")]
        public async Task<IActionResult> PostQuoteItemTravel([FromBody] QuoteItemTravel newObject, ApiVersion apiVersion)
        {
            // Travel routes, like labor, check only the role for the travel type on every
            // operation.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only create rights on the travel type are checked.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemTravel))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused.
            var result = await biz.TravelCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemTravelId must match GetQuoteItemTravel's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemTravel), new { QuoteItemTravelId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single travel
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">object with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Quote with passed in ID not found</response>
        [HttpGet("items/travels/{QuoteItemTravelId}")]
        public async Task<IActionResult> GetQuoteItemTravel([FromRoute] long QuoteItemTravelId)
        {
            // Reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only the full read role is checked.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemTravel))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing travel record gives 404.
            var result = await biz.TravelGetAsync(QuoteItemTravelId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }




        /// <summary>
        /// Update travel
        /// </summary>
        [HttpPut("items/travels")]
        public async Task<IActionResult> PutQuoteItemTravel([FromBody] QuoteItemTravel updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only modify rights are checked.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemTravel))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The concurrency check is in the business layer.
            var result = await biz.TravelPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated travel record is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing travel
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but unit hardware makes associated PM invalid thus cannot be removed</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/travels/{QuoteItemTravelId}")]
        public async Task<IActionResult> DeleteQuoteItemTravel([FromRoute] long QuoteItemTravelId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only delete rights are checked.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemTravel))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400.
            var result = await biz.TravelDeleteAsync(QuoteItemTravelId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //travel

        #region Quote hardware unit
        /// <summary>
        /// Create unit
        /// </summary>
        /// <param name="newObject"></param>
        /// <response code="201">Created</response>
        /// <response code="400">object or part of with problem</response>
        /// <response code="403">User does not have access through role assignment</response>    
        [HttpPost("items/units")]
        public async Task<IActionResult> PostQuoteItemUnit([FromBody] QuoteItemUnit newObject, ApiVersion apiVersion)
        {
            // Unit writes refuse restricted-type users. Unit reads refuse only restricted
            // subcontractors.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            QuoteBiz biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Create needs the unit create role and a user who is not restricted-type.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.QuoteItemUnit) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // Null means refused.
            var result = await biz.UnitCreateAsync(newObject);
            if (result == null) { return BadRequest(new ApiErrorResponse(biz.Errors)); }

            // QuoteItemUnitId must match GetQuoteItemUnit's parameter name.
            return CreatedAtAction(nameof(GetQuoteItemUnit), new { QuoteItemUnitId = result.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(result));
        }



        /// <summary>
        /// Get single unit
        /// </summary>

        /// <response code="200">Ok</response>
        /// <response code="400">unit with problem, see messages</response>
        /// <response code="403">User does not have access through role assignment</response>    
        /// <response code="404">Item with passed in ID not found</response>
        [HttpGet("items/units/{QuoteItemUnitId}")]
        public async Task<IActionResult> GetQuoteItemUnit([FromRoute] long QuoteItemUnitId)
        {
            // Reads are blocked during maintenance.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Only restricted subcontractors are refused unit reads.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.QuoteItemUnit) || biz.UserIsSubContractorRestricted)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A missing unit gives 404.
            var result = await biz.UnitGetAsync(QuoteItemUnitId, true);
            if (result == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(result));
        }



        /// <summary>
        /// Update unit information
        /// </summary>
        /// <remarks>
        /// This route can update all unit fields except MeterUnitWarrantyExpiration and MeterWarrantyExpiration which are calculated/managed internally.
        /// </remarks>
        [HttpPut("items/units")]
        public async Task<IActionResult> PutQuoteItemUnit([FromBody] QuoteItemUnit updatedObject)
        {
            // Validation runs before roles on update.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //get our context and check authorizations
            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot modify units.
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.QuoteItemUnit) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());


            // The business layer handles concurrency and whatever fields it manages itself.
            var result = await biz.UnitPutAsync(updatedObject);
            if (result == null)
            {
                // Conflicts become 409, other failures 400.
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                {
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                }
                else
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }

            // The full updated unit is returned.
            return Ok(ApiOkResponse.Response(result));
        }

        /// <summary>
        /// Delete an existing unit
        /// </summary>
        /// <response code="204">Ok</response>
        /// <response code="400">Probably an object with contsraints violated or not found</response>
        /// <response code="400">Ok but hardware is part of a customer management agreement associated with items on this work order</response>
        /// <response code="403">User does not have access through role assignment</response> 
        /// <response code="503">API not available (undergoing maintenance or re-index)</response>  
        [HttpDelete("items/units/{QuoteItemUnitId}")]
        public async Task<IActionResult> DeleteQuoteItemUnit([FromRoute] long QuoteItemUnitId)
        {
            // Maintenance check first.
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = QuoteBiz.GetBiz(ct, HttpContext);
            // Restricted-type users cannot delete units.
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.QuoteItemUnit) || biz.UserIsRestrictedType)
                return StatusCode(403, new ApiNotAuthorizedResponse());

            // A refused delete comes back as 400 with the business errors.
            var result = await biz.UnitDeleteAsync(QuoteItemUnitId);
            if (!result)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // 204 on success.
            return NoContent();
        }
        #endregion //unit
    }
}
