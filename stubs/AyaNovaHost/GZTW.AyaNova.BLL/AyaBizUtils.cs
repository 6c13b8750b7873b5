// Stand-in for the desktop client's business utilities (GZTW.AyaNova.BLL, can't be had). The plug-in licence
// check stays shut: PluginAllowed always answers no (there is no licence to read).
using System;
using System.Reflection;

namespace GZTW.AyaNova.BLL
{
    public static class AyaBizUtils
    {
        public static bool PluginAllowed(string pluginName, DateTime buildAt)
        {
            return false;
        }

        /// <summary>No subscription is on file, so no build counts as newer than it.</summary>
        public static bool PluginTooNew(string pluginName, DateTime buildAt)
        {
            return false;
        }

        /// <summary>No subscription is on file.</summary>
        public static DateTime PluginSubscriptionDate(string pluginName)
        {
            return DateTime.MinValue;
        }

        /// <summary>The full edition (not Lite) is what the stand-in offers.</summary>
        public static bool Lite
        {
            get { return false; }
        }

        public static GlobalSettings GlobalSettings
        {
            get { return new GlobalSettings(); }
        }

        /// <summary>The value of a public static property (or field) of the object's type, null when it has none.</summary>
        public static object GetBizObjectStaticPropertyValue(object obj, string propertyName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            Type t = obj.GetType();
            PropertyInfo pi = t.GetProperty(propertyName, flags);
            if (pi != null)
                return pi.GetValue(null, null);
            FieldInfo fi = t.GetField(propertyName, flags);
            return fi == null ? null : fi.GetValue(null);
        }
    }
}
