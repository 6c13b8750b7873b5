// Stand-in for the business library's date type (CSLA, can't be had): a date that the plug-ins unwrap with .Date.
using System;

namespace CSLA
{
    public struct SmartDate
    {
        public SmartDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }
    }
}
