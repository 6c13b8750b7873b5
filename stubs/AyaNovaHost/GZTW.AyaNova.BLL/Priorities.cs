// Stand-in for the desktop client's Priority collection (GZTW.AyaNova.BLL, can't be had): the data file's "Priorities" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class Priorities : List<Priority>
    {
        public static Priorities GetItems()
        {
            var list = new Priorities();
            list.AddRange(HostRecords.All<Priority>("Priorities"));
            return list;
        }
    }
}
