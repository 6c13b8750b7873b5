// Stand-in for the desktop client's part serial pick list (GZTW.AyaNova.BLL, can't be had): plug-ins use only its type.
namespace GZTW.AyaNova.BLL
{
    public class PartSerialPickList
    {
    }
}
