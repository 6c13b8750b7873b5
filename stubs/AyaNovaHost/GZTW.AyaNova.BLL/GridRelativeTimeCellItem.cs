// Stand-in for the desktop client's relative-time grid cell (GZTW.AyaNova.BLL, can't be had): plug-ins use only its type.
namespace GZTW.AyaNova.BLL
{
    public class GridRelativeTimeCellItem
    {
    }
}
