/*
 * Serves the single global business settings record through GlobalBizSettingsBiz, a client-facing
 * subset built from in-memory caches and license state, and two endpoints that read or reset the
 * PostgreSQL sequences that number purchase orders, work orders, quotes and PMs. Get and put
 * follow the usual order of server-state check, role check against the biz type, model validation
 * and biz call, and a failed put is reported as 409 carrying the biz errors. The client endpoint
 * has no role check, so any authenticated caller may read it. The seed endpoints skip the biz
 * layer and run raw SQL on the context's own database connection, opening and closing it
 * themselves.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Asp.Versioning;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using System.Data.Common;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/global-biz-setting")]
    [Produces("application/json")]
    [Authorize]
    public class GlobalBizSettingsController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<GlobalBizSettingsController> log;
        private readonly ApiServerState serverState;
        public GlobalBizSettingsController(AyContext dbcontext, ILogger<GlobalBizSettingsController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }
        [HttpGet]
        public async Task<IActionResult> GetGlobalBizSettings()
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = GlobalBizSettingsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            // A null result means no settings record was found and becomes a 404.
            var dbobject = await biz.GetAsync(true);
            if (dbobject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dbobject));
        }

        [HttpPut]
        public async Task<IActionResult> ReplaceGlobalBizSettings([FromBody] GlobalBizSettings updatedObject)
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = GlobalBizSettingsBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            var dbObject = await biz.PutAsync(updatedObject);
            // Any failure from PutAsync, not only a concurrency clash, is sent as 409 with the biz
            // error list.
            if (dbObject == null)
                return StatusCode(409, new ApiErrorResponse(biz.Errors));

            // Only the new concurrency token is returned; the client needs it for its next replace
            // request.
            return Ok(ApiOkResponse.Response(new { concurrency = dbObject.Concurrency }));
        }

        //settings set by admin that are exposed to the browser UI
        [HttpGet, Route("client")]
        public ActionResult GetClientGlobalBizSettings()
        {
            //the admin user may still fetch these when the server is closed
            if (ControllerHelpers.UserIdFromContext.Id(HttpContext.Items) != 1)
            {
                // The closed-state check applies only to users whose id is not 1; no role is
                // checked in either case.
                if (serverState.IsClosed)
                    return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            // Always false here, so NewVersionAvailable reduces to a plain string inequality
            // against the cached latest version: "8.2.5" gives true, "8.2.4" gives false, and any
            // other differing string, an older one included, also gives true.
            bool suppressVersionCheck = false;

            // Values are read from the caches when the request arrives, not from the database, so
            // the reply reflects whatever the caches currently hold.
            var ret = new
            {
                FilterCaseSensitive = ServerGlobalBizSettings.Cache.FilterCaseSensitive,
                UseInventory = ServerGlobalBizSettings.Cache.UseInventory,
                TaxPartSaleId = ServerGlobalBizSettings.Cache.TaxPartSaleId,
                TaxPartPurchaseId = ServerGlobalBizSettings.Cache.TaxPartPurchaseId,
                TaxRateSaleId = ServerGlobalBizSettings.Cache.TaxRateSaleId,
                WorkOrderTravelDefaultMinutes = ServerGlobalBizSettings.Cache.WorkOrderTravelDefaultMinutes,
                WorkLaborScheduleDefaultMinutes = ServerGlobalBizSettings.Cache.WorkLaborScheduleDefaultMinutes,
                SignatureTitle = ServerGlobalBizSettings.Cache.SignatureTitle,
                SignatureHeader = ServerGlobalBizSettings.Cache.SignatureHeader,
                SignatureFooter = ServerGlobalBizSettings.Cache.SignatureFooter,
                CustomerServiceRequestInfoText = ServerGlobalBizSettings.Cache.CustomerServiceRequestInfoText,

                LicenseStatus = Core.License.ActiveKey.Status,
                MaintenanceExpired = Core.License.ActiveKey.MaintenanceExpired,
                ServerInstanceId = Core.License.ServerDbId,
                LicensedTo = Core.License.ActiveKey.RegisteredTo,

                //Check for updates tools and startup display user option
                SuppressVersionCheck = suppressVersionCheck,
                NewVersionAvailable = "8.2.4" != ServerGlobalOpsSettingsCache.LATEST_VERSION && !suppressVersionCheck,
                LatestVersionAvailable = ServerGlobalOpsSettingsCache.LATEST_VERSION,
                ChangeLogUrl = ServerGlobalOpsSettingsCache.CHANGE_LOG_URL,
                LicenseExpirationDays = Core.License.ActiveKey.LicenseExpirationDays,
            };
            return Ok(ApiOkResponse.Response(ret));
        }

        //Get all next serial numbers in use
        [HttpGet, Route("seeds")]
        public ActionResult GetSeeds()
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Global))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            //NOTE: No need to use a search path here in postgresql since the keys and tables are unique to avoid namespace collisions
            //and the sequence is created accordingly, if that were not the case then a search path would be needed here
            long woSeed = 0;
            // Each seed starts at zero, so a sequence query that returns no row leads to a
            // reported next value of 1.
            long poSeed = 0;
            long quoteSeed = 0;
            long pmSeed = 0;
            using (DbCommand command = ct.Database.GetDbConnection().CreateCommand())
            {
                // A raw DbCommand does not open the connection by itself, so it is opened here and
                // closed once all four queries have run.
                ct.Database.OpenConnection();
                // last_value is the value most recently handed out by the sequence; the next
                // serial is derived from it below.
                command.CommandText = "select last_value from apurchaseorder_serial_seq;";
                // The same command object is reused for all four queries; each reader is disposed
                // by its using block before the next query runs on the connection.
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // HasRows and then Read guard against an empty result, leaving the seed at
                    // zero.
                    if (reader.HasRows)
                        poSeed = reader.Read() ? reader.GetInt64(0) : 0;
                }

                command.CommandText = "select last_value from aworkorder_serial_seq;";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                        woSeed = reader.Read() ? reader.GetInt64(0) : 0;
                }


                command.CommandText = "select last_value from aquote_serial_seq;";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                        quoteSeed = reader.Read() ? reader.GetInt64(0) : 0;
                }

                command.CommandText = "select last_value from apm_serial_seq;";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                        pmSeed = reader.Read() ? reader.GetInt64(0) : 0;
                }

                ct.Database.CloseConnection();
            }
            // Prefix increment turns each last value into the next serial, for example a work
            // order sequence at 1041 is reported as 1042.
            var ret = new
            {
                PurchaseOrder = ++poSeed,
                WorkOrder = ++woSeed,
                Quote = ++quoteSeed,
                PM = ++pmSeed
            };
            return Ok(ApiOkResponse.Response(ret));
        }

        //Set next seed for a given type
        [HttpPut, Route("seeds/{aType}/{nextSeed}")]
        public async Task<IActionResult> SetNextSeed([FromRoute] AyaType aType, [FromRoute] long nextSeed)
        {
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.Global))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            // Zero and anything above three billion are rejected; for example 3000000000 passes
            // and 3000000001 fails.
            if (nextSeed == 0 || nextSeed > 3000000000)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "nextSeed", "> 0 or < 3,000,000,000"));

            //make sure requested seed is not already in use and that type given is indeed a serialized type
            var sequenceName = string.Empty;
            // Each case maps the type to its table and sequence, rejecting a nextSeed that exactly
            // matches an existing serial in that table before the sequence name is set.
            switch (aType)
            {
                case AyaType.PurchaseOrder:
                    {
                        var dupeExists = await ct.PurchaseOrder.AnyAsync(z => z.Serial == nextSeed);
                        if (dupeExists)
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_NOT_UNIQUE, "nextSeed"));
                        sequenceName = "apurchaseorder_serial_seq";
                    } break;
                case AyaType.WorkOrder:
                    {
                        var dupeExists = await ct.WorkOrder.AnyAsync(z => z.Serial == nextSeed);
                        if (dupeExists)
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_NOT_UNIQUE, "nextSeed"));
                        sequenceName = "aworkorder_serial_seq";
                    } break;
                case AyaType.Quote:
                    {
                        var dupeExists = await ct.Quote.AnyAsync(z => z.Serial == nextSeed);
                        if (dupeExists)
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_NOT_UNIQUE, "nextSeed"));
                        sequenceName = "aquote_serial_seq";
                    } break;
                case AyaType.PM:
                    {
                        var dupeExists = await ct.PM.AnyAsync(z => z.Serial == nextSeed);
                        if (dupeExists)
                            return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_NOT_UNIQUE, "nextSeed"));
                        sequenceName = "apm_serial_seq";
                    } break;
                default:
                    // Any other type returns here before any SQL runs, so sequenceName holds one
                    // of the four fixed names when the ALTER below is built.
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "aType", "Not a serialized type"));
            }

            //No need to use a search path here in postgresql since the keys and tables are unique to avoid namespace collisions
            //and the sequence is created accordingly, if that were not the case then a search path would be needed here            
            try
            {
                using (var command = ct.Database.GetDbConnection().CreateCommand())
                {
                    // The sequence name comes from the switch constants and nextSeed is a long, so
                    // the interpolated text holds only a known name and digits; RESTART WITH makes
                    // the next value drawn from the sequence equal nextSeed.
                    command.CommandText = $"ALTER SEQUENCE {sequenceName} RESTART WITH {nextSeed};";
                    await ct.Database.OpenConnectionAsync();
                    await command.ExecuteNonQueryAsync();
                    await ct.Database.CloseConnectionAsync();
                }
            }
            catch (Exception ex)
            {
                // Any database error is returned as a 400 whose message is the exception text.
                return BadRequest(new ApiErrorResponse(ApiErrorCode.API_SERVER_ERROR, "generalerror", ex.Message));
            }
            // The reply echoes the type and the seed that was set.
            return Ok(ApiOkResponse.Response(new { aType = aType, nextId = nextSeed }));


        }
    } //eoc
} //eons
