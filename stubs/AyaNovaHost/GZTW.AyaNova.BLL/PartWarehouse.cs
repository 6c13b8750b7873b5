// Stand-in for the desktop client's part warehouse (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "PartWarehouses" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class PartWarehouse : BizObject
    {
        public string Description { get; set; }

        /// <summary>The data file's "GlobalSettings"."DefaultWarehouseID".</summary>
        public static Guid DefaultWarehouseID
        {
            get { return (Guid?)HostData.Section("GlobalSettings")["DefaultWarehouseID"] ?? Guid.Empty; }
        }
    }
}
