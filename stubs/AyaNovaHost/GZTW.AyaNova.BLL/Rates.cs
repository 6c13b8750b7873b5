// Stand-in for the desktop client's Rate collection (GZTW.AyaNova.BLL, can't be had): the data file's "Rates" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Rates : List<Rate>
    {
        public static Rates GetItems(bool regional)
        {
            var list = new Rates();
            list.AddRange(HostRecords.All<Rate>("Rates"));
            return list;
        }
    }
}
