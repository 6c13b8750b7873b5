// Stand-in for the desktop client's work order kinds (GZTW.AyaNova.BLL, can't be had).
namespace GZTW.AyaNova.BLL
{
    public enum WorkorderTypes
    {
        Service,
        Quote,
        PreventiveMaintenance
    }
}
