// Stand-in for the desktop client's TaxCode collection (GZTW.AyaNova.BLL, can't be had): the data file's "TaxCodes" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class TaxCodes : List<TaxCode>
    {
        public static TaxCodes GetItems()
        {
            var list = new TaxCodes();
            list.AddRange(HostRecords.All<TaxCode>("TaxCodes"));
            return list;
        }
    }
}
