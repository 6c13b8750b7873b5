// Stand-in for the desktop client's rate unit charge description (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "RateUnitChargeDescriptions" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class RateUnitChargeDescription
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
