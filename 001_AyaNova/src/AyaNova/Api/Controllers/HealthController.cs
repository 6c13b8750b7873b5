/*
 * Reports service health over HTTP by running the registered ASP.NET Core health checks and
 * returning the overall status as plain text.
 */
using System;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Swashbuckle.AspNetCore.Annotations;

namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/health")]
    [Produces("text/plain")]
    [Authorize]
    public class HealthController : ControllerBase
    {
        private readonly HealthCheckService _healthCheckService;

        public HealthController(HealthCheckService healthCheckService)
        {
            _healthCheckService = healthCheckService;
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so this endpoint answers without a
        /// login. ResponseCache with Location None keeps the response from being cached.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [SwaggerOperation(OperationId = "Health_Get")]
        [ProducesResponseType(typeof(string), 200)]
        [ResponseCache(Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> Get()
        {
            var healthReport = await _healthCheckService.CheckHealthAsync();
            // Only Healthy maps to 200; Degraded or Unhealthy returns 503, with the status name as
            // the body.
            return healthReport.Status == HealthStatus.Healthy ? Ok(healthReport.Status.ToString()) : StatusCode(503, healthReport.Status.ToString());
        }
    }
}
