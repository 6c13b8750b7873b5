/*
 * Reads role flags from request items under AY_ROLES; a null entry makes the unboxing cast throw.
 */
using System.Collections.Generic;
using AyaNova.Biz;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class UserRolesFromContext
    {
        internal static AuthorizationRoles Roles(IDictionary<object, object> HttpContextItems)
        {
            return ( AuthorizationRoles ) HttpContextItems["AY_ROLES"];
        }
    }//eoc
}//eons
