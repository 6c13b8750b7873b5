/*
 * Reads the user type from request items under AY_USER_TYPE; a null entry makes the unboxing cast
 * throw.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class UserTypeFromContext
    {
        internal static UserType Type(IDictionary<object, object> HttpContextItems)
        {
            return ( UserType ) HttpContextItems["AY_USER_TYPE"];
        }
    }//eoc
}//eons
