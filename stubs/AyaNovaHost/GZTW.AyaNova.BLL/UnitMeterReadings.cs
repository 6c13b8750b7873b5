// Stand-in for the desktop client's UnitMeterReading collection (GZTW.AyaNova.BLL, can't be had): the data file's "UnitMeterReadings" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UnitMeterReadings : List<UnitMeterReading>
    {
        public static UnitMeterReadings GetItems(Guid unitId)
        {
            var list = new UnitMeterReadings();
            list.AddRange(HostRecords.All<UnitMeterReading>("UnitMeterReadings").Where(x => x.UnitID == unitId));
            return list;
        }
    }
}
