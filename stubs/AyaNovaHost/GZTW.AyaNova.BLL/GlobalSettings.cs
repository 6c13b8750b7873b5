// Stand-in for the desktop client's global settings (GZTW.AyaNova.BLL, can't be had): the data file's
// "GlobalSettings" object.
namespace GZTW.AyaNova.BLL
{
    public class GlobalSettings
    {
        public bool UseNotification
        {
            get { return (bool?)HostData.Section("GlobalSettings")["UseNotification"] ?? false; }
        }
    }
}
