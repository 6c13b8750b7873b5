// Stand-in for the desktop client's plug-in menu item (the client can't be had).
using System.Drawing;

namespace AyaNova.PlugIn
{
    public class AyaNovaPluginMenuItem
    {
        public AyaNovaPluginMenuItem(string commandKey, string menuItemText, Image largeImage, Image smallImage)
        {
            CommandKey = commandKey;
            MenuItemText = menuItemText;
            LargeImage = largeImage;
            SmallImage = smallImage;
        }

        public string CommandKey { get; }
        public string MenuItemText { get; }
        public Image LargeImage { get; }
        public Image SmallImage { get; }
    }
}
