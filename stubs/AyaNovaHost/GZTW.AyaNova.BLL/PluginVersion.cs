// Stand-in for the desktop client's plug-in version (GZTW.AyaNova.BLL, can't be had): plug-ins built with the
// client report the client library's version.
namespace GZTW.AyaNova.BLL
{
    public static class PluginVersion
    {
        public static string Value
        {
            get { return typeof(PluginVersion).Assembly.GetName().Version.ToString(); }
        }
    }
}
