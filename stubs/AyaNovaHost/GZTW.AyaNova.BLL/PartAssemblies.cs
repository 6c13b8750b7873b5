// Stand-in for the desktop client's PartAssembly collection (GZTW.AyaNova.BLL, can't be had): the data file's "PartAssemblies" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartAssemblies : List<PartAssembly>
    {
        public static PartAssemblies GetItems()
        {
            var list = new PartAssemblies();
            list.AddRange(HostRecords.All<PartAssembly>("PartAssemblies"));
            return list;
        }
    }
}
