// Stand-in for the desktop client's user types (GZTW.AyaNova.BLL, can't be had): the members the plug-ins name.
namespace GZTW.AyaNova.BLL
{
    public enum UserTypes
    {
        Administrator,
        Schedulable,
        NonSchedulable,
        Client,
        HeadOffice,
        Utility
    }
}
