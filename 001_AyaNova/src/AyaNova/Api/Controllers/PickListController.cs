/*
 * Serves lists of name/id items per record type and manages the per-type PickListTemplate records
 * that shape them. The list endpoint resolves a pick list definition for the requested AyaType
 * through PickListFactory and checks the caller's roles. It then passes the query text, inactive
 * flag, preselected ids, list variant and template to PickListBiz, which returns items, or null
 * with its Errors filled. The single endpoint returns one record's templated name. The template
 * endpoints read, list, replace and delete stored templates by AyaType, and one endpoint returns
 * the column definitions a pick list offers. Every action first checks the shared server state and
 * answers 503 with its reason when it blocks requests.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Linq;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.PickList;


namespace AyaNova.Api.Controllers
{
	//////////////////////////////////////////////////////////////
	//
	// PickList
	//
	[ApiController]
	[ApiVersion("8.0")]   //ONLY API VERSIONS IN ATTRIBUTES, bug in swashbuckl
	[Route("api/v{version:apiVersion}/pick-list")]
	[Produces("application/json")]
	[Authorize]
	public class PickListController : ControllerBase
	{
	    private readonly AyContext ct;
	    private readonly ILogger<PickListController> log;
        /// <summary>
        /// The list, single and template-read actions test IsClosed here, while the other actions
        /// test IsOpen.
        /// </summary>
        private readonly ControllerHelpers.ApiServerState serverState;

	    public PickListController(AyContext dbcontext, ILogger<PickListController> logger, ControllerHelpers.ApiServerState apiServerState)
	    {
	        ct = dbcontext;
	        log = logger;
            serverState = apiServerState;
	    }

	    [HttpPost("list")]
	    public async Task<IActionResult> PostList([FromBody] PickListOptions pickListParams)
	    {
	        if (serverState.IsClosed)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        // A type the factory does not support yields no pick list object and gets 404 before
	        // any role check.
	        IAyaPickList PickList = PickListFactory.GetAyaPickList(pickListParams.AyaType);
	        if (PickList == null)
	            return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));
	        // Access is granted if the caller holds any of the roles the pick list definition
	        // itself allows, not a role tied to the biz type.
	        if (!Authorized.HasAnyRole(HttpContext.Items, PickList.AllowedRoles))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);

	        // The head office variant limits results to the caller's own head office. Only head
	        // office users with a linked, non-zero head office id may use it, and anyone else gets
	        // 403.
	        if (pickListParams.ListVariant == "ho")
	        {
	            long UserId = UserIdFromContext.Id(HttpContext.Items);
	            if (UserTypeFromContext.Type(HttpContext.Items) != UserType.HeadOffice)
	                return StatusCode(403, new ApiNotAuthorizedResponse());
	            // Reads just the HeadOfficeId of the current user without change tracking; a
	            // missing user row also yields null and so 403.
	            long? headOfficeId = await ct.User.AsNoTracking().Where(x => x.Id == UserId).Select(x => x.HeadOfficeId).SingleOrDefaultAsync();
	            if (headOfficeId == null || headOfficeId == 0)
	                return StatusCode(403, new ApiNotAuthorizedResponse());
	            // The variant is rewritten as the head office id plus a fixed suffix, so head
	            // office id 42 becomes "42,15", and the biz receives this rewritten value.
	            pickListParams.ListVariant = $"{headOfficeId},15";
	        }

	        // A null list signals failure, with the reasons in biz.Errors; any non-null list, even
	        // an empty one, is returned as 200.
	        List<NameIdActiveItem> o = await biz.GetPickListAsync(PickList, pickListParams.Query, pickListParams.Inactive, pickListParams.PreselectedIds.ToArray(), pickListParams.ListVariant, log, pickListParams.Template);
	        if (o == null)
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        return Ok(ApiOkResponse.Response(o));
	    }

	    [HttpPost("single")]
	    public async Task<IActionResult> PostSingle([FromBody] PickListSingleOptions pickListSingleParams)
	    {
	        if (serverState.IsClosed)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        // Unlike the list endpoint, access is checked with the select role for the requested
	        // type, and no factory lookup happens before the biz call.
	        if (!Authorized.HasSelectRole(HttpContext.Items, pickListSingleParams.AyaType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);
	        // Asks the biz for the templated name of the single record with this id, using the
	        // given variant and template; null means failure and becomes 400 with the biz errors.
	        string o = await biz.GetTemplatedNameAsync(pickListSingleParams.AyaType, pickListSingleParams.Id, pickListSingleParams.ListVariant, log, pickListSingleParams.Template);
	        if (o == null)
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        return Ok(ApiOkResponse.Response(o));
	    }

	    [HttpGet("template/{ayaType}")]
	    public async Task<IActionResult> GetPickListTemplate([FromRoute] AyaType ayaType)
	    {
	        if (serverState.IsClosed)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        // When no template is returned for the type, the null result maps to 404.
	        PickListTemplate o = await biz.GetAsync(ayaType, true);
	        if (o == null)
	            return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));
	        return Ok(ApiOkResponse.Response(o));
	    }

	    [HttpGet("template/list")]
	    public ActionResult GetTemplateList()
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        // The list of all pick list types is built for the caller's translation id rather than
	        // a fixed one.
	        long translationId = UserTranslationIdFromContext.Id(HttpContext.Items);
	        List<NameIdItem> o = biz.GetListOfAllPickListTypes(translationId);
	        if (o == null)
	            return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, null));
	        return Ok(ApiOkResponse.Response(o));
	    }

	    [HttpPost("template")]
	    public async Task<IActionResult> ReplacePickListTemplate([FromBody] PickListTemplate template)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        // A concurrency conflict arrives as a DbUpdateConcurrencyException rather than in
	        // biz.Errors, so it is caught and mapped to 409. Other refusals come back as false and
	        // become 400.
	        try
	        {
	            if (!await biz.ReplaceAsync(template))
	                return BadRequest(new ApiErrorResponse(biz.Errors));
	        }
	        catch (DbUpdateConcurrencyException)
	        {
	            return StatusCode(409, new ApiErrorResponse(ApiErrorCode.CONCURRENCY_CONFLICT, null, null));
	        }
	        return NoContent();
	    }

	    [HttpDelete("template/{ayaType}")]
	    public async Task<IActionResult> DeletePickListTemplate([FromRoute] AyaType ayaType)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));
	        PickListBiz biz = PickListBiz.GetBiz(ct, HttpContext);
	        if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType))
	            return StatusCode(403, new ApiNotAuthorizedResponse());
	        // Templates are deleted per AyaType, and a false result returns the biz errors as 400.
	        if (!await biz.DeleteAsync(ayaType))
	            return BadRequest(new ApiErrorResponse(biz.Errors));
	        return NoContent();
	    }

	    [HttpGet("template/listfields/{ayaType}")]
	    public ActionResult GetPickListFields([FromRoute] AyaType ayaType)
	    {
	        if (!serverState.IsOpen)
	            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
	        // Only the factory is consulted here, so no biz object is built and no role check
	        // applies beyond the controller's Authorize attribute.
	        IAyaPickList PickList = PickListFactory.GetAyaPickList(ayaType);
	        if (PickList == null)
	            return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, "PickList for type  \"" + ayaType.ToString() + "\" not supported"));
	        return Ok(ApiOkResponse.Response(PickList.ColumnDefinitions));
	    }

	}//eoc

}//eons
