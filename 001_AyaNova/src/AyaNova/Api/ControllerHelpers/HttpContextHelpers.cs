/*
 * Wraps the role checks of Authorized and the readers of the caller's id, roles and translation id
 * as extension methods on the request's Items dictionary, each passing that dictionary straight
 * through.
 */
using System.Collections.Generic;
using AyaNova.Biz;

namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// Extension-method form of Authorized and User*FromContext on HttpContext.Items.
    /// </summary>
    internal static class HttpContextHelpers
    {
        internal static bool HasReadFullRole(this IDictionary<object, object> items, AyaType aType) => Authorized.HasReadFullRole(items, aType);
        internal static bool HasModifyRole(this IDictionary<object, object> items, AyaType aType) => Authorized.HasModifyRole(items, aType);
        internal static bool HasDeleteRole(this IDictionary<object, object> items, AyaType aType) => Authorized.HasDeleteRole(items, aType);
        /// <summary>
        /// The class is named in full because, inside this class, the simple name would mean the
        /// extension method itself; the two lines below need the same.
        /// </summary>
        internal static long UserIdFromContext(this IDictionary<object, object> items) => ControllerHelpers.UserIdFromContext.Id(items);
        internal static AuthorizationRoles UserRolesFromContext(this IDictionary<object, object> items) => ControllerHelpers.UserRolesFromContext.Roles(items);
        internal static long UserTranslationIdFromContext(this IDictionary<object, object> items) => ControllerHelpers.UserTranslationIdFromContext.Id(items);
    }
}
