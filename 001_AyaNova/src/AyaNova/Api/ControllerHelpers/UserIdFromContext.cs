/*
 * Reads the user id from request items under AY_USER_ID; a null entry yields 0.
 */
using System.Collections.Generic;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class UserIdFromContext
    {
        internal static long Id(IDictionary<object, object> HttpContextItems)
        {

            long? val = (long?) HttpContextItems["AY_USER_ID"];
            return val == null ? 0 : ( long ) val;
        }
    }//eoc
}//eons
