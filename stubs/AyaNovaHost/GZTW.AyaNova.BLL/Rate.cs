// Stand-in for the desktop client's rate (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "Rates" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class Rate : BizObject
    {
        public RateTypes RateType { get; set; }
        public string Description { get; set; }
        public string AccountNumber { get; set; }
        public Guid RateUnitChargeDescriptionID { get; set; }
        public Guid ClientGroupID { get; set; }
        public decimal Cost { get; set; }
        public decimal Charge { get; set; }
        public bool ContractRate { get; set; }
    }
}
