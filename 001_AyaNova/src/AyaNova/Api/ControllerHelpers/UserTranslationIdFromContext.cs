/*
 * Reads the translation id from request items; a null entry falls back to the server boot
 * configuration default.
 */
using AyaNova.Util;
using System.Collections.Generic;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class UserTranslationIdFromContext
    {
        internal static long Id(IDictionary<object, object> HttpContextItems)
        {
            long? val = ( long? ) HttpContextItems["AY_TRANSLATION_ID"];
            return val == null ? ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID : ( long ) val;
        }
    }//eoc
}//eons
