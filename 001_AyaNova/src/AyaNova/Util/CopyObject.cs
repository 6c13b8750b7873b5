using System;
using System.Linq;
using System.Reflection;

namespace AyaNova.Util
{
    internal static class CopyObject
    {
        /// <summary>
        /// Copies each readable property of source onto the writable property of the same name
        /// and a compatible type on destination, except the properties named in
        /// excludedProperties (comma separated, e.g. "Id, UserId").
        /// </summary>
        internal static void Copy(object source, object destination, string excludedProperties = "", BindingFlags memberAccess = BindingFlags.Public | BindingFlags.Instance)
        {
            var excluded = (excludedProperties ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var destType = destination.GetType();
            foreach (var sp in source.GetType().GetProperties(memberAccess))
            {
                if (!sp.CanRead || sp.GetIndexParameters().Length > 0 || excluded.Contains(sp.Name))
                    continue;
                var dp = destType.GetProperty(sp.Name, memberAccess);
                if (dp == null || !dp.CanWrite || dp.GetIndexParameters().Length > 0 || !dp.PropertyType.IsAssignableFrom(sp.PropertyType))
                    continue;
                dp.SetValue(destination, sp.GetValue(source));
            }
        }
    }
}
