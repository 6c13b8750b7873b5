/*
 * Exposes a fixed build time, stored as a tick count, and a string read from the shared
 * StringTable.
 */
using System;

namespace AyaNova.PlugIn.QuickNotification
{
    public static class Timestamp
    {
        public static DateTime BuildAt { get { return new DateTime(638053345317118616L); } }
        public static string TimeStampedBy { get { return App.Resources.StringTable.ReadString(3220); } }
    }
}
