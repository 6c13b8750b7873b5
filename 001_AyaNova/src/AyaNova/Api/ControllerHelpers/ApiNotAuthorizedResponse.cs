/*
 * Builds the body sent back for an unauthorized request: an ApiError with code NOT_AUTHORIZED, no
 * target, and the stock translation key for that code as its message.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using AyaNova.Util;
using AyaNova.Biz;

namespace AyaNova.Api.ControllerHelpers
{
    public class ApiNotAuthorizedResponse
    {
        public ApiNotAuthorizedResponse()
        {
            // The message is a key name built as ErrorAPI followed by the numeric error code, not
            // readable text.
            this.Error = new ApiError(ApiErrorCode.NOT_AUTHORIZED, ApiErrorCodeStockMessage.GetTranslationCodeForApiErrorCode(ApiErrorCode.NOT_AUTHORIZED), null);
            //Consider logging
            log.LogDebug("ApiErrorCode={0}, message={1}", 2004, this.Error.Message);
        }

        //PROPERTIES
        ///This object array provided for downward compatibility
        ///readonly property
        public ApiError Error { get; }

        ////////////////////////////////////////////////////////////////////////////
        //Logging
        [JsonIgnore]
        private ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger<ApiNotAuthorizedResponse>();

    }//eoc
}//eons
