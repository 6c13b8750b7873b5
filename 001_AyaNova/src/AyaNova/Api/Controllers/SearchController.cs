using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using Asp.Versioning;
using AyaNova.Models;
using System;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Every endpoint in this controller checks server state first, then permissions where they
    /// apply, then input.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/search")]
    [Produces("application/json")]
    [Authorize]
    public class SearchController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<SearchController> log;
        private readonly ApiServerState serverState;

        /// <summary>
        /// The database context, logger and server state all come from dependency injection and are
        /// kept for the life of the request.
        /// </summary>
        public SearchController(AyContext dbcontext, ILogger<SearchController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        // POST api/v8/search
        /// <summary>
        /// Search for objects matching the supplied search parameters
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> PostSearch([FromBody] Biz.Search.SearchRequestParameters searchParams)
        {
            // A closed server answers 503 before the body is validated or any query runs.
            if (serverState.IsOpen == false) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 service temporarily unavailable
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));

            // Translation, roles and user id come from HttpContext.Items, which the request
            // pipeline fills before the action runs; the search uses them to shape results for
            // this user.
            var rval = ApiOkResponse.Response(await Biz.Search.DoSearchAsync(ct, UserTranslationIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items), UserIdFromContext.Id(HttpContext.Items), searchParams));
            return Ok(rval);
        }//post






        // GET 
        /// <summary>
        /// Get object information for WIP displays etc
        /// </summary>
        [HttpGet("info/{ayaType}/{id}")]
        public async Task<IActionResult> GetInfo([FromRoute] AyaType ayaType, [FromRoute] long id, [FromQuery] string phrase, [FromQuery] int max = 80)
        {
            // The server state check comes first so a closed server answers 503 before roles or
            // input are looked at.
            if (serverState.IsOpen == false) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 service temporarily unavailable
            // Full read rights on the requested type are needed here because the info text can
            // show record content; the ancestor endpoint below accepts any role.
            if (!Authorized.HasReadFullRole(HttpContext.Items, ayaType)) return StatusCode(403, new ApiNotAuthorizedResponse());
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // A zero id is refused here before the info lookup runs.
            if (id == 0) return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(id), "id can't be zero"));

            var rval = ApiOkResponse.Response(await Biz.Search.GetInfoAsync(UserTranslationIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items), UserIdFromContext.Id(HttpContext.Items), phrase, max, ayaType, id, ct));
            return Ok(rval);


        }//eoe




        // GET 
        /// <summary>
        /// Get ancestor info for objects that support auto linking (WOI's, Quote items, PM items)
        /// </summary>
        [HttpGet("ancestor/{ayaType}/{id}")]
        public async Task<IActionResult> GetAncestor([FromRoute] AyaType ayaType, [FromRoute] long id)
        {
            //SERVER DOWN
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 service temporarily unavailable

            //FOLLOW THE RULES
            if (!Authorized.HasAnyRole(HttpContext.Items, ayaType)) return StatusCode(403, new ApiNotAuthorizedResponse());

            //QC
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));
            // Unlike GetInfo, this check names no field, so the error carries null where GetInfo
            // passes nameof(id); a zero id is rejected before any lookup runs.
            if (id == 0) return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, null, "id can't be zero"));

            //ANY OBJECTS THAT HAVE INHERITED ANCESTORS CAN BE HANDLED BY 
            //LOOKING UP THE OBJECT AND GETTING THE DIRECT ANCESTOR
            //RATHER THAN HASSLING ABOUT GETTING THE TOP-MOST ANCESTOR
            //SINCE THOSE OBJECTS HAVE A DEFINED, LOCKED, PATTERN OF OWNERSHIP DOWN TO THE TOP MOST ANCESTOR
            //QUOTE ITEM -> QUOTE
            //PM ITEM -> PM
            //WORKORDER ITEMS -> WORKORDER
            switch (ayaType)
            {
                //WORKORDER ITEMS
                case AyaType.WorkOrderItem://WOI's
                case AyaType.WorkOrderItemExpense:
                case AyaType.WorkOrderItemLabor:
                case AyaType.WorkOrderItemLoan:
                case AyaType.WorkOrderItemPart:
                case AyaType.WorkOrderItemPartRequest:
                case AyaType.WorkOrderItemScheduledUser:
                case AyaType.WorkOrderItemTask:
                case AyaType.WorkOrderItemTravel:
                case AyaType.WorkOrderItemUnit:
                case AyaType.WorkOrderItemOutsideService:
                    //get Workorder (since it's an ancestor)
                    var aidWO = await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(ayaType, id, ct);
                    // Only ParentId from the lookup is used, and the type is always fixed to
                    // WorkOrder, whatever item type came in, so the client is sent straight to the
                    // top-level work order.
                    var atiWO = new AyaTypeId(AyaType.WorkOrder, aidWO.ParentId);
                    // The response carries the type as an integer plus the object id, e.g. {
                    // typeInt: <WorkOrder as int>, id: 42 } for an item whose work order is 42.
                    return Ok(ApiOkResponse.Response(new { typeInt = atiWO.ATypeAsInt, id = atiWO.ObjectId }));

                //QUOTE ITEMS
                case AyaType.QuoteItemExpense:
                case AyaType.QuoteItemLabor:
                case AyaType.QuoteItem:
                case AyaType.QuoteItemLoan:
                case AyaType.QuoteItemPart:
                case AyaType.QuoteItemScheduledUser:
                case AyaType.QuoteItemTask:
                case AyaType.QuoteItemTravel:
                case AyaType.QuoteItemUnit:
                case AyaType.QuoteItemOutsideService:
                    //get Quote (since it's an ancestor)
                    var aidQuote = await QuoteBiz.GetQuoteIdFromRelativeAsync(ayaType, id, ct);
                    // Same pattern as the work order branch: the returned type is always Quote,
                    // never the item's own type.
                    var atiQuote = new AyaTypeId(AyaType.Quote, aidQuote.ParentId);
                    return Ok(ApiOkResponse.Response(new { typeInt = atiQuote.ATypeAsInt, id = atiQuote.ObjectId }));

                //PM ITEMS
                case AyaType.PMItem:
                case AyaType.PMItemExpense:
                case AyaType.PMItemLabor:
                case AyaType.PMItemLoan:
                case AyaType.PMItemPart:
                case AyaType.PMItemScheduledUser:
                case AyaType.PMItemTask:
                case AyaType.PMItemTravel:
                case AyaType.PMItemUnit:
                case AyaType.PMItemOutsideService:
                    //get PM (since it's an ancestor)
                    var aidPM = await PMBiz.GetPMIdFromRelativeAsync(ayaType, id, ct);
                    // Same pattern again: the returned type is always PM, with the parent id from
                    // the PM lookup.
                    var atiPM = new AyaTypeId(AyaType.PM, aidPM.ParentId);
                    return Ok(ApiOkResponse.Response(new { typeInt = atiPM.ATypeAsInt, id = atiPM.ObjectId }));



                // Any type not listed above has no fixed single parent, so it is refused with a
                // 400 rather than looked up.
                default:
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, null, "Only types with ancestors are valid"));

            }//switch

        }//eoe

    }//eoc
}//eons
