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

        /// <summary>The database connection: the data file's "GlobalSettings"."SingleUserConnection" / "CloudServer".</summary>
        public static ConnectionSetting AyaNovaConnectionSetting
        {
            get { return new ConnectionSetting(); }
        }

        public class ConnectionSetting
        {
            public bool SingleUserConnection
            {
                get { return (bool?)HostData.Section("GlobalSettings")["SingleUserConnection"] ?? true; }
            }

            public bool CloudServer
            {
                get { return (bool?)HostData.Section("GlobalSettings")["CloudServer"] ?? false; }
            }
        }

        /// <summary>A file size for people: bytes, KB, MB or GB.</summary>
        public static string FileSizeDisplay(decimal size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            int i = 0;
            while (size >= 1024 && i < units.Length - 1)
            {
                size /= 1024;
                i++;
            }
            return size.ToString(i == 0 ? "0" : "0.##") + " " + units[i];
        }

        /// <summary>An image of an attached file in wiki HTML: an img tag whose source names the file's id.</summary>
        public static readonly System.Text.RegularExpressions.Regex rxAyaImageTags = new System.Text.RegularExpressions.Regex(
            "<img[^>]*?src=\"[^\"]*?(?<guid>[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})[^\"]*\"[^>]*>");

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
