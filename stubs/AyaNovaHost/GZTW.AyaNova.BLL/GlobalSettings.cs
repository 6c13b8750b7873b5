// Stand-in for the desktop client's global settings (GZTW.AyaNova.BLL, can't be had): the data file's
// "GlobalSettings" object.
using System;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class GlobalSettings
    {
        private static JToken S(string name)
        {
            return HostData.Section("GlobalSettings")[name];
        }

        public bool UseInventory { get { return (bool?)S("UseInventory") ?? false; } }
        public Guid TaxPartPurchaseID { get { return (Guid?)S("TaxPartPurchaseID") ?? Guid.Empty; } }
        public Guid TaxPartSaleID { get { return (Guid?)S("TaxPartSaleID") ?? Guid.Empty; } }
        public Guid TaxRateSaleID { get { return (Guid?)S("TaxRateSaleID") ?? Guid.Empty; } }
        public int LaborSchedUserDfltTimeSpan { get { return (int?)S("LaborSchedUserDfltTimeSpan") ?? 0; } }
        public int TravelDfltTimeSpan { get { return (int?)S("TravelDfltTimeSpan") ?? 0; } }
        public int WorkorderCloseByAge { get { return (int?)S("WorkorderCloseByAge") ?? 0; } }
        public int NotifySMTPPort { get { return (int?)S("NotifySMTPPort") ?? 587; } }
        public string NotifySMTPHost { get { return (string)S("NotifySMTPHost") ?? ""; } }
        public string NotifySMTPAccount { get { return (string)S("NotifySMTPAccount") ?? ""; } }
        public string NotifySMTPPassword { get { return (string)S("NotifySMTPPassword") ?? ""; } }
        public string NotifySMTPFrom { get { return (string)S("NotifySMTPFrom") ?? ""; } }

        public bool UseNotification
        {
            get { return (bool?)HostData.Section("GlobalSettings")["UseNotification"] ?? false; }
        }
    }
}
