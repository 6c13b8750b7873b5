using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using AyaNova.Models;
using System;
using AyaNova.Util;
using AyaNova.Biz;
using System.Threading.Tasks;
using AyaNova.Core;
using License = AyaNova.Core.License;//the static licence class, not the License entity in AyaNova.Models
using AyaNova.Api.ControllerHelpers;
using Microsoft.Extensions.Logging;

namespace AyaNova.Api.Controllers
{

    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/license")]
    [Produces("application/json")]
    [Authorize]
    public class LicenseController : ControllerBase
    {
        readonly AyContext ct;
        readonly ILogger log;
        readonly ApiServerState serverState;

        public LicenseController(AyContext dbcontext, ILogger<LicenseController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;

            log = logger;
            serverState = apiServerState;
        }

        ///<summary>
        ///License info route
        ///</summary>
        [HttpGet]
        public ActionResult GetLicenseInfo()
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            ///AUTHORIZE EARLY TO PRESERVE resources         
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.License))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            var ret = License.LicenseInfoAsJson;
            return Ok(ApiOkResponse.Response(ret));

        }//eom

        ///<summary>
        ///Database empty check route
        ///</summary>
        [HttpGet("database-empty")]
        public async Task<IActionResult> GetDbEmpty()
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            ///AUTHORIZE EARLY TO PRESERVE DB QUERIES         
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.License))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            bool ret = await DbUtil.DBIsEmptyAsync(ct, log);
            return Ok(ApiOkResponse.Response(ret));
        }//eom



        ///<summary>
        ///Fetch (or update) license route
        ///</summary>
        [HttpPost]
        public async Task<IActionResult> FetchLicense()
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            ///AUTHORIZE EARLY TO PRESERVE DB QUERIES         
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.License))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            try
            {
                string ret = await License.FetchKeyAsync(serverState, ct, log, false);
                //log fetch event
                if (ret == "ok")
                {
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.License, AyaEvent.LicenseFetch, null), ct);
                }
                else if (ret != "notfound")
                {
                    // 'notfound" is businesss as usual for trial licenses
                    // all other cases mean a problem happened and it wasn't able to update the license
                    // see License.FetchKeyAsync for what it returns 
                    log.LogError("LicenseController::FetchLicense - failed: " + ret);
                }
                return Ok(ret);
            }
            catch (Exception ex)
            {
                //look for special error EC E1020, no license key registered
                Exception e = ex;
                while (e.InnerException != null) e = e.InnerException;
                if (e.Message.Contains("E1020"))
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "LICENSE_KEY", e.Message));
                }
                throw;
            }

        }//eom

        ///<summary>
        ///Request trial license route
        ///</summary>
        [HttpPost("trialRequest")]
        public async Task<IActionResult> RequestTrial([FromBody] RequestTrial trialRequest)
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            ///AUTHORIZE EARLY TO PRESERVE DB QUERIES         
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.License))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //this only applies to empty databases
            bool ret = await DbUtil.DBIsEmptyAsync(ct, log);
            if (!ret)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Only an empty AyaNova database can request a trial key. Erase the database to proceed with a new trial."));

            //and only if there isn't a registered live key already
            if (!License.ActiveKey.IsEmpty && !License.ActiveKey.TrialLicense)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "There is an active registered license. Only an unlicensed or trial license database can request a trial key."));

            // proceed
            try
            {
                string result = await License.RequestTrialAsync(trialRequest, log);
                //log fetch event
                if (result == "ok")
                {
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.License, AyaEvent.LicenseTrialRequest, null), ct);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                //look for special error EC E1020, no license key registered
                Exception e = ex;
                while (e.InnerException != null) e = e.InnerException;
                if (e.Message.Contains("E1020"))
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "LICENSE_KEY", e.Message));
                }
                throw;
            }

        }//eom



        ///<summary>
        ///Empty the database of data route 
        ///requires accept code string in body
        ///</summary>
        [HttpPost("permanently-erase-all-data")]
        public async Task<IActionResult> RemoveAllData([FromBody] string acceptCode)
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            if (UserIdFromContext.Id(HttpContext.Items) != 1 || string.IsNullOrWhiteSpace(acceptCode) || acceptCode.ToLowerInvariant() != "i understand")
                return StatusCode(403, new ApiNotAuthorizedResponse());

            await DbUtil.EmptyBizDataFromDatabaseForSeedingOrImportingAsync(log, false);
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(1, 0, AyaType.Global, AyaEvent.EraseAllData, null), ct);
            return NoContent();
        }//eom


        ///<summary>
        ///Empty the database of data route except for tax codes
        ///requires accept code string in body
        ///</summary>
        [HttpPost("permanently-erase-all-data-keep-tax-codes")]
        public async Task<IActionResult> RemoveAllDataKeepTaxCodes([FromBody] string acceptCode)
        {
            //--------------------------------------------
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            if (UserIdFromContext.Id(HttpContext.Items) != 1 || string.IsNullOrWhiteSpace(acceptCode) || acceptCode.ToLowerInvariant() != "i understand")
                return StatusCode(403, new ApiNotAuthorizedResponse());

            await DbUtil.EmptyBizDataFromDatabaseForSeedingOrImportingAsync(log, true);
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(1, 0, AyaType.Global, AyaEvent.EraseAllData, null), ct);
            return NoContent();
        }//eom




        ///<summary>
        ///Flag EULA consent from user login route user doesn't need to be already logged in for this
        ///requires accept code string in body
        ///</summary>
        [HttpPost("lc")]
        [AllowAnonymous]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> lc([FromBody] string acceptCode)
        {
            //NOTE: not off limits to API use, this one is for direct UI only
            if (string.IsNullOrWhiteSpace(acceptCode) || acceptCode.ToLowerInvariant() != "iaccepttheagreement")
                return StatusCode(403, new ApiNotAuthorizedResponse());

            await License.FlagEULA(ct, log);
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(1, 0, AyaType.Global, AyaEvent.Modified, "End user license agreement consent obtained"), ct);

            return NoContent();
        }//eom



    }//eoc
}//eons
