/*
 * Provides one POST endpoint that returns KPI datasets for graphs: after the server-state and
 * model checks it passes the options, caller roles, logger and user id to
 * KPIFetcher.GetResponseAsync and returns that result.
 */
using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using AyaNova.KPI;
using AyaNova.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace AyaNova.Api.Controllers
{
    ///<Summary>
    ///KPI API, returns key data for graphs
    ///</summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/kpi")]
    [Produces("application/json")]
    [Authorize]
    public class KPIController : ControllerBase
    {
        /// <summary>
        /// Per-request database context, passed only to KPIFetcher.
        /// </summary>
        readonly AyContext ct;

        readonly Microsoft.Extensions.Logging.ILogger log;
        readonly ApiServerState serverState;

        public KPIController(AyContext dbcontext, ILogger<KPIController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;

            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Handles returning KPI object datasets from POST verb
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> PostList([FromBody] KPIRequestOptions options)
        {
            //--------------------------------------------
            if (serverState.IsClosed)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //--------------------------------------------
            //VALIDATE
            if (!ModelState.IsValid)
	            return BadRequest(new ApiErrorResponse(ModelState));

            // The caller's roles and id are handed to the fetcher along with the options.
            var ret = await KPIFetcher.GetResponseAsync(ct, options, UserRolesFromContext.Roles(HttpContext.Items), log, UserIdFromContext.Id(HttpContext.Items));

            //--------------------------------------------
            //ALL DONE
            // Return the response object
            return Ok(ret);
        }


    }//eoc
}//eons
