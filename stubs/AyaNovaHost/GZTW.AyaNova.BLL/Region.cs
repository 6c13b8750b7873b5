// Stand-in for the desktop client's region object (GZTW.AyaNova.BLL, can't be had): the default region's id is
// the data file's "GlobalSettings"."DefaultRegionID".
using System;

namespace GZTW.AyaNova.BLL
{
    public class Region
    {
        public static Guid DefaultRegionID
        {
            get { return (Guid?)HostData.Section("GlobalSettings")["DefaultRegionID"] ?? Guid.Empty; }
        }
    }
}
