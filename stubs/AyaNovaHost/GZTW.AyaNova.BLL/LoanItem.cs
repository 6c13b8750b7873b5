// Stand-in for the desktop client's loan item object (GZTW.AyaNova.BLL, can't be had): the data file's "LoanItems" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class LoanItem : BizObject
    {
        public string Serial { get; set; }
        public decimal RateHour { get; set; }
        public decimal RateHalfDay { get; set; }
        public decimal RateDay { get; set; }
        public decimal RateWeek { get; set; }
        public decimal RateMonth { get; set; }
        public decimal RateYear { get; set; }

        public static LoanItem GetItem(Guid id)
        {
            return HostRecords.Get<LoanItem>("LoanItems", id);
        }
    }
}
