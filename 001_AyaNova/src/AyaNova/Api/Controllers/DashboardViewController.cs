using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// DashboardView controller
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/dashboard-view")]
    [Produces("application/json")]
    [Authorize]
    public class DashboardViewController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<DashboardViewController> log;
        private readonly ApiServerState serverState;
        public DashboardViewController(AyContext dbcontext, ILogger<DashboardViewController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }




        // GET: api/<controller>
        [HttpGet]
        public async Task<IActionResult> GetDashboardView()
        {
            // The view is always the one belonging to the signed-in user, so no id is taken from
            // the route.
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = DashboardViewBiz.GetBiz(ct, HttpContext);

            //NOTE: _No_ authorization on this because dashboard is available at GUEST level and all it returns is this which is not biz type

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            var dashboardView = await biz.GetAsync();
            if (dashboardView == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));


            return Ok(ApiOkResponse.Response(dashboardView));
        }



        [HttpPut]
        /// <summary>
        /// Replaces the dashboard view for this user
        /// </summary>
        /// <param name="theView"></param>
        /// <returns></returns>
        public async Task<IActionResult> PutDashboardView([FromBody] string theView)
        {
            if (!serverState.IsOpen)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = DashboardViewBiz.GetBiz(ct, HttpContext);

            //NOTE: _No_ authorization on this because dashboard is available at GUEST level and all it returns is this which is not biz type

            DashboardView dashboardView = await biz.GetAsync();
            // An update needs the stored view to exist first, and when it does not the client gets
            // 404 rather than having one created.
            if (dashboardView == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            try
            {
                var result = await biz.PutAsync(dashboardView, theView);
                if (!result)
                    return BadRequest(new ApiErrorResponse(biz.Errors));

            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception can mean the row was removed meanwhile or was changed by
                // another save, and the existence check tells 404 apart from 409.
                var exists = await biz.ExistsAsync();
                if (!exists)
                    return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
                else
                    return StatusCode(409, new ApiErrorResponse(ApiErrorCode.CONCURRENCY_CONFLICT));
            }

            // The token is read from the entity after the save, so it reflects the value that was
            // just stored.
            return Ok(ApiOkResponse.Response(new { Concurrency = dashboardView.Concurrency }));

        }


    }


}
