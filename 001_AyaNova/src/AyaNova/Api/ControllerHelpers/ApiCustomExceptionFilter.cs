using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;
using AyaNova.Util;

namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// Any exception a controller lets through is logged and answered with a 500 carrying the
    /// standard error object (API_SERVER_ERROR and the exception messages).
    /// </summary>
    public class ApiCustomExceptionFilter : IExceptionFilter
    {
        private readonly ILogger log;

        public ApiCustomExceptionFilter(ILogger logger)
        {
            log = logger;
        }

        public void OnException(ExceptionContext context)
        {
            log.LogError(context.Exception, "Unhandled exception in {0}", context.ActionDescriptor.DisplayName);
            context.Result = new ObjectResult(new ApiErrorResponse(ApiErrorCode.API_SERVER_ERROR, null, context.Exception.ExtractAllExceptionMessages()))
            {
                StatusCode = 500
            };
            context.ExceptionHandled = true;
        }
    }
}
