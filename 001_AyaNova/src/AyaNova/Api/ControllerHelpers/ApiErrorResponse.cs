using Microsoft.AspNetCore.Mvc.ModelBinding;
using AyaNova.Util;
using System.Collections.Generic;
using AyaNova.Biz;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using System;

namespace AyaNova.Api.ControllerHelpers
{
    public class ApiErrorResponse
    {
        /// <summary>
        /// Return an error with an error code, optional target for the error and optional message
        /// If message is not present the stock translation key for the error code is used
        /// </summary>
        /// <param name="apiCode"></param>
        /// <param name="target"></param>
        /// <param name="reason"></param>
        public ApiErrorResponse(Biz.ApiErrorCode apiCode, string target = null, string reason = null)
        {
            //if message is null then use the translation key for this api err code
            if (reason == null)
            {
                // With no message given, the stock key is "ErrorAPI" plus the numeric code, for
                // the client to translate.
                reason = ApiErrorCodeStockMessage.GetTranslationCodeForApiErrorCode(apiCode);
            }


            this.Error = new ApiError(apiCode, reason, target);
            //Consider logging
            log.LogDebug("apiCode={0}, target={1}, message={2}", apiCode, target, reason);
        }


        /////////////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Could spot any validation errors in modelstate
        /// pass in model state
        /// extract and send  msg in api error and then also 
        /// http://stackoverflow.com/questions/33049217/accessing-modelstate-in-an-actionfilterattribute
        /// </summary>
        public ApiErrorResponse(ModelStateDictionary modelState)
        {
            // Only an invalid model state can be reported here; a valid one throws rather than
            // sending an empty validation error.
            if (modelState.IsValid)
            {
                throw new System.ArgumentException("ModelState must be invalid", nameof(modelState));
            }
            // Every model state failure is reported as one VALIDATION_FAILED error, with one
            // detail per field error.
            this.Error = new ApiError(ApiErrorCode.VALIDATION_FAILED, ApiErrorCodeStockMessage.GetTranslationCodeForApiErrorCode(ApiErrorCode.VALIDATION_FAILED), null);
            this.Error.Details = new List<ApiDetailError>();

            // Each key is a bound field name and becomes the Target of its details, so a field
            // with two errors gives two details.
            foreach (string key in modelState.Keys)
            {
                var errors = modelState[key].Errors;
                foreach (var error in errors)
                {
                    // The message joins the user text and the exception text; when both are blank
                    // it stays an empty string.
                    string message = "";
                    if (!String.IsNullOrWhiteSpace(error.ErrorMessage))
                    {
                        //user generated
                        message = message + error.ErrorMessage + ". ";
                    }
                    if (error.Exception != null && !String.IsNullOrWhiteSpace(error.Exception.Message))
                    {
                        //system generated exceptions
                        message = message + "Exception: " + error.Exception.Message;
                    }
                    // Every model state detail carries the same fixed error string, whatever the
                    // cause.
                    this.Error.Details.Add(new ApiDetailError { Target = key, Message = message, Error = "2203" });
                }
            }

            //Consider logging
            log.LogDebug("BadRequest - Validation error");
        }//eoc


        /// <summary>
        /// Return an error set resulting from (BizObject) Validate instance method
        /// </summary>
        /// <param name="resultErrors"></param>
        public ApiErrorResponse(List<ValidationError> errors)
        {
            // Business validation errors share the VALIDATION_FAILED wrapper, but each detail
            // keeps its own numeric code as a string.
            this.Error = new ApiError(ApiErrorCode.VALIDATION_FAILED, ApiErrorCodeStockMessage.GetTranslationCodeForApiErrorCode(ApiErrorCode.VALIDATION_FAILED), null);
            this.Error.Details = new List<ApiDetailError>();
            // An empty list still gives an error with an empty Details array, not an omitted one;
            // a null list throws.
            foreach (ValidationError ve in errors)
            {
                this.Error.Details.Add(new ApiDetailError { Target = ve.Target, Message = ve.Message, Error = ((int)ve.Code).ToString() });
            }
            //Consider logging
            log.LogDebug("BadRequest - Validation error");
        }



        //PROPERTIES

        public ApiError Error { get; }


        ////////////////////////////////////////////////////////////////////////////
        //Logging
        [JsonIgnore]
        private ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger<ApiErrorResponse>();
    }//eoc
}//eons
