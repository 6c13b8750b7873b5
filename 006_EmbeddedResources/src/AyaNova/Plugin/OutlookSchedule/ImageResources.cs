using System.Drawing;

namespace AyaNova.Plugin.OutlookSchedule
{
    /// <summary>
    /// The plug-in's icons. The art is missing: blank placeholder images.
    /// </summary>
    internal static class ImageResources
    {
        public static Image OutlookSchedule16 { get { return new Bitmap(16, 16); } }
        public static Image OutlookSchedule32 { get { return new Bitmap(32, 32); } }
    }
}
