using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    internal static class ApiErrorCodeStockMessage
    {
        //Gets stock translation resource keyname for api error code string
        internal static string GetTranslationCodeForApiErrorCode(ApiErrorCode code)
        {
            // The key is "ErrorAPI" plus the numeric code, for example "ErrorAPI2004" for code
            // 2004.
            return "ErrorAPI" + ((int)code).ToString();
        }
    }
}
