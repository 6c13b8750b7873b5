using Asp.Versioning;
using AyaNova.Api.ControllerHelpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// The API root page (api/v8/), which the launcher opens in the browser once the server is up:
    /// server state and links to the API documentation and the health check.
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}")]
    [AllowAnonymous]
    public class ApiRootController : ControllerBase
    {
        private readonly ApiServerState serverState;
        public ApiRootController(ApiServerState apiServerState)
        {
            serverState = apiServerState;
        }

        [HttpGet]
        [Produces("text/html")]
        public ContentResult Index()
        {
            string state = System.Net.WebUtility.HtmlEncode(serverState.GetState().ToString() + (serverState.IsSystemLocked ? " (locked: " + serverState.Reason + ")" : ""));
            return Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>AyaNova API</title></head><body>"
                + "<h1>AyaNova server API v8</h1>"
                + $"<p>Server state: {state}</p>"
                + "<ul><li><a href=\"/api-docs\">API documentation</a></li><li><a href=\"/api/v8/health\">Health</a></li><li><a href=\"/\">Web client</a></li></ul>"
                + "</body></html>", "text/html");
        }
    }
}
