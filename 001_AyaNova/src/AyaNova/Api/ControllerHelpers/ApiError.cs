using Newtonsoft.Json;
using System.Collections.Generic;

namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// This object is returned as a property on the result of ApiErrorResponse
    /// when a http4xx invalid request or other error request occurs
    /// the front end expects this object type so do NOT alter
    /// everything else is a standard Json object
    /// </summary>
    public class ApiError
    {
        ///NOTE: must be string as front end expects string and doesn't handle numbers

        /// <summary>
        /// Error code
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Detailed information on error
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] // <--- this just doesn't make the property if empty
        public List<ApiDetailError> Details { get; internal set; }


        /// <summary>
        /// Details, Message and Target are left out of the JSON when null, so callers see only the
        /// members that were set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] // <--- this just doesn't make the property if empty

        /// <summary>
        /// Text human readable interpretation of error
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// If there was a "target" of the error
        /// isFor instance in the case of non-validation errors it's helpful to know where
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] // <--- this just doesn't make the property if empty

        public string Target { get; }

        /// <summary>
        /// Message and Target are optional; a null for either leaves that member out of the
        /// serialized error.
        /// </summary>
        public ApiError(Biz.ApiErrorCode apiCode, string message = null, string target = null)
        {
            // The numeric value of the enum is sent as a string, for example a code of 2200
            // becomes "2200".
            this.Code = ((int)apiCode).ToString();
            this.Target = target;
            this.Message = message;
        }
    }//eoc
}//eons
