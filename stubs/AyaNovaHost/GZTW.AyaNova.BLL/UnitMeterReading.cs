// Stand-in for the desktop client's unit meter reading (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "UnitMeterReadings" records
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UnitMeterReading
    {
        public Guid ID { get; set; }
        public Guid UnitID { get; set; }
        public Guid WorkorderItemID { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
        public long Meter { get; set; }
        public string MeterDate { get; set; }
        public string Description { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
    }
}
