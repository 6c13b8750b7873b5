// Stand-in for the desktop client's rate types (GZTW.AyaNova.BLL, can't be had).
namespace GZTW.AyaNova.BLL
{
    public enum RateTypes
    {
        Service,
        Travel
    }
}
