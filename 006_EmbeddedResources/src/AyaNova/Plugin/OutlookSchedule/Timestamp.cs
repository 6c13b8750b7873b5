using System;

namespace AyaNova.PlugIn.OutlookSchedule
{
    public static class Timestamp
    {
        /// <summary>
        /// Build date checked by the host's plug-in licence; fixed, like the other plug-ins' Timestamp.
        /// </summary>
        public static DateTime BuildAt { get { return new DateTime(638053345317118616L); } }
    }
}
