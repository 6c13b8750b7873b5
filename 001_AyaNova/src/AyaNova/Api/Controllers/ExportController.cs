/*
 * Turns a data list selection into export data. After the server-open check and a full-read role
 * check on the list's type, it asks BizObjectFactory for that type's Biz, built with the caller's
 * id, roles and translation id. It goes on only if that Biz can export. The selection's ids are
 * rebuilt for the caller before the Biz reads them.
 */
using System;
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
    /// Export: the selected rows of a data list (or all rows under its filter) as the JSON records the
    /// object's Biz gives (IExportAbleObject); the counterpart of the import route.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/export")]
    [Produces("application/json")]
    [Authorize]
    public class ExportController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<ExportController> log;
        private readonly ApiServerState serverState;
        public ExportController(AyContext dbcontext, ILogger<ExportController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostExport([FromBody] DataListSelectedRequest selectedRequest)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // The role is checked on the type named in the request body, before the model is
            // validated.
            if (!Authorized.HasReadFullRole(HttpContext.Items, selectedRequest.AType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var bizObject = BizObjectFactory.GetBizObject(selectedRequest.AType, ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items), UserTranslationIdFromContext.Id(HttpContext.Items));
            // A type whose Biz does not implement IExportAbleObject gets 400 INVALID_OPERATION,
            // with the type named in the message.
            if (bizObject is not IExportAbleObject exportable)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, $"Export not supported for {selectedRequest.AType} objects"));

            // SelectedRowIds is overwritten with the rehydrated list, so GetExportData sees only
            // the ids RehydrateIdList built for this caller.
            selectedRequest.SelectedRowIds = await selectedRequest.RehydrateIdList(ct, UserRolesFromContext.Roles(HttpContext.Items), log, UserIdFromContext.Id(HttpContext.Items), UserTranslationIdFromContext.Id(HttpContext.Items));
            // Guid.Empty: not run as a tracked job
            return Ok(ApiOkResponse.Response(await exportable.GetExportData(selectedRequest, Guid.Empty)));
        }
    }
}
