/*
 * Reads the user name from request items; a null, empty or whitespace value becomes UNKNOWN USER
 * NAME.
 */
using System;
using System.Collections.Generic;

namespace AyaNova.Api.ControllerHelpers
{
	internal static class UserNameFromContext
	{
		internal static string Name(IDictionary<object, object> HttpContextItems)
		{

			string val = (string) HttpContextItems["AY_USERNAME"];
			return String.IsNullOrWhiteSpace(val) ? "UNKNOWN USER NAME" : val;
		}
	}//eoc
}//eons
