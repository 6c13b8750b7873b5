// Stand-in for the desktop client's RateUnitChargeDescription collection (GZTW.AyaNova.BLL, can't be had): the data file's "RateUnitChargeDescriptions" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class RateUnitChargeDescriptions : List<RateUnitChargeDescription>
    {
        public static RateUnitChargeDescriptions GetItems()
        {
            var list = new RateUnitChargeDescriptions();
            list.AddRange(HostRecords.All<RateUnitChargeDescription>("RateUnitChargeDescriptions"));
            return list;
        }

        /// <summary>The entry with that id, or null.</summary>
        public RateUnitChargeDescription this[Guid id]
        {
            get { return this.FirstOrDefault(x => x.ID == id); }
        }
    }
}
