// Stand-in for the desktop client's vendor types (GZTW.AyaNova.BLL, can't be had).
namespace GZTW.AyaNova.BLL
{
    public enum VendorTypes
    {
        Manufacturer,
        Shipper,
        Subcontractor,
        ThirdPartyRepair,
        Wholesaler
    }
}
