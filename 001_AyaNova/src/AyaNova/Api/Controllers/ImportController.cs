/*
 * Accepts a batch of import data for one object type, named by AType, and passes it to that type's
 * biz object. The type drives both the create-role check and which biz object BizObjectFactory
 * builds from the caller's user id and roles. Types whose biz object does not implement
 * IImportAbleObject are rejected. The response is a list of result lines: a fixed header line,
 * followed by whatever lines ImportData returns.
 */
using System;
using System.Collections.Generic;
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
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/import")]
    [Produces("application/json")]
    [Authorize]
    public class ImportController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly Microsoft.Extensions.Logging.ILogger<ImportController> log;
        private readonly ApiServerState serverState;
        public ImportController(AyContext dbcontext, Microsoft.Extensions.Logging.ILogger<ImportController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        [HttpPost]
        public async Task<IActionResult> PostImportData([FromBody] AyImportData importData, ApiVersion apiVersion)
        {
            //If server is in maintenance mode and no request from maintenance accepting user (admin) then reject
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // Authorisation is per imported type, so the caller needs create rights on AType
            // itself rather than on any import-specific permission.
            if (!Authorized.HasCreateRole(HttpContext.Items, importData.AType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            //Import results as list of strings
            //Shouldn't need to be formatted since in a JSON response / render client-side
            List<string> ImportResult = new List<string>();
            ImportResult.Add("Import results\n");


            log.LogDebug($"Instantiating biz object handler for {importData.AType}");
            var bizObject = BizObjectFactory.GetBizObject(importData.AType, ct, UserIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items));
            // A type without import support gets 400 with INVALID_OPERATION and a message naming
            // the type, before any of the data is handed to a biz object.
            if (bizObject is not IImportAbleObject)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, $"Import not supported for {importData.AType} objects"));

            ImportResult.AddRange(await ((IImportAbleObject)bizObject).ImportData(importData));
           
            return Ok(ApiOkResponse.Response(ImportResult));
        }
    }
}
