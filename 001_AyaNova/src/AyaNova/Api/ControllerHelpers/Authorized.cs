/*
 * Answers whether the current user may act on a type of object by comparing the user's role flags
 * with the BizRoleSet defined for that type. Each check comes as a pair: one overload pulls the
 * roles from the request's item dictionary and passes them to an overload that takes roles
 * directly. The levels nest. Change grants select, read-full, create, modify and delete.
 * ReadFullRecord grants select and read-full. Select grants only select. A type with no role set
 * fails every type-based check.
 */
using System.Collections.Generic;
using AyaNova.Biz;
using EnumsNET;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class Authorized
    {

        internal static bool HasAnyRole(IDictionary<object, object> HttpContextItems, AuthorizationRoles CheckRoles)
        {
            // The request items must hold a roles entry; a null entry makes the cast in
            // UserRolesFromContext throw.
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasAnyRole(CurrentUserHasRoles, CheckRoles);
        }

        /// <summary>
        /// HasAnyFlags is true when the two masks share at least one bit, so a user with flags X|Y
        /// passes a check for Y|Z; an empty CheckRoles mask always gives false.
        /// </summary>
        internal static bool HasAnyRole(AuthorizationRoles currentUserRoles, AuthorizationRoles CheckRoles)
        {
            return currentUserRoles.HasAnyFlags(CheckRoles);
        }


        internal static bool HasAnyRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasAnyRole(CurrentUserHasRoles, aType);
        }

        /// <summary>
        /// All three levels are OR-ed into one mask so that a single HasAnyFlags test passes a user
        /// who holds any level at all.
        /// </summary>
        internal static bool HasAnyRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);
            if (required == null)
                return false;

            //Any level will do, just need the permission at all
            AuthorizationRoles totalRoles = required.ReadFullRecord |
                                required.Change |
                                required.Select;

            return currentUserRoles.HasAnyFlags(totalRoles);
        }


        internal static bool HasSelectRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasSelectRole(CurrentUserHasRoles, aType);
        }


        /// <summary>
        /// The three tests together amount to one test against Change|ReadFullRecord|Select, so
        /// this gives the same answer as the type-based HasAnyRole.
        /// </summary>
        internal static bool HasSelectRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);

            if (required == null)
                return false;

            //level change implies select level so always has to be considered for select operations
            if (currentUserRoles.HasAnyFlags(required.Change))
                return true;

            if (currentUserRoles.HasAnyFlags(required.ReadFullRecord))
                return true;

            if (currentUserRoles.HasAnyFlags(required.Select))
                return true;

            return false;
        }


        internal static bool HasReadFullRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasReadFullRole(CurrentUserHasRoles, aType);
        }
        /// <summary>
        /// Select alone is not enough here; a user who holds only the type's Select roles gets
        /// false.
        /// </summary>
        internal static bool HasReadFullRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);
            if (required == null)
                return false;

            //Level change implies raed full so always has to be considers with read full access
            AuthorizationRoles totalRoles = required.ReadFullRecord | required.Change;

            return currentUserRoles.HasAnyFlags(totalRoles);
        }





        internal static bool HasCreateRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasCreateRole(CurrentUserHasRoles, aType);
        }
        /// <summary>
        /// Create, modify and delete each require only the type's Change roles and give identical
        /// answers; each has its own copy of the rule, so changing one leaves the others as they
        /// are.
        /// </summary>
        internal static bool HasCreateRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);

            if (required == null)
                return false;

            if (currentUserRoles.HasAnyFlags(required.Change))
                return true;
            return false;
        }

        internal static bool HasModifyRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            return HasModifyRole(CurrentUserHasRoles, aType);
        }
        internal static bool HasModifyRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);

            if (required == null)
                return false;

            if (currentUserRoles.HasAnyFlags(required.Change))
                return true;
            return false;
        }

        internal static bool HasDeleteRole(IDictionary<object, object> HttpContextItems, AyaType aType)
        {
            AuthorizationRoles CurrentUserHasRoles = UserRolesFromContext.Roles(HttpContextItems);
            long CurrentUser = UserIdFromContext.Id(HttpContextItems);
            return HasDeleteRole(CurrentUserHasRoles, aType);
        }

        internal static bool HasDeleteRole(AuthorizationRoles currentUserRoles, AyaType aType)
        {
            BizRoleSet required = BizRoles.GetRoleSet(aType);
            if (required == null)
                return false;

            if (currentUserRoles.HasAnyFlags(required.Change))
                return true;
            return false;
        }

    }//eoc
}//eons
