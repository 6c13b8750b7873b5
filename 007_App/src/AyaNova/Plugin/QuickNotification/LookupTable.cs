using System.Collections.Generic;

namespace AyaNova.Plugin.QuickNotification
{
    /// <summary>
    /// Shared lookups built on first use: NameIndex maps a work-order service list's type name to its kind (0 to 8).
    /// </summary>
    internal static class LookupTable
    {
        internal static Dictionary<string, int> NameIndex;
    }
}
