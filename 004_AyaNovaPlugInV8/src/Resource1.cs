using System.Drawing;

namespace AyaNova.PlugIn.V8
{
    /// <summary>The plug-in's icons: blank placeholders (the original art is not available).</summary>
    internal static class Resource1
    {
        internal static Image Dump16 { get { return new Bitmap(16, 16); } }
        internal static Image Dump32 { get { return new Bitmap(32, 32); } }
    }
}
