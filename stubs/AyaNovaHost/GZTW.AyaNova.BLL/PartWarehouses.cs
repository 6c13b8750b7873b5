// Stand-in for the desktop client's PartWarehouse collection (GZTW.AyaNova.BLL, can't be had): the data file's "PartWarehouses" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartWarehouses : List<PartWarehouse>
    {
        public static PartWarehouses GetItems(bool regional)
        {
            var list = new PartWarehouses();
            list.AddRange(HostRecords.All<PartWarehouse>("PartWarehouses"));
            return list;
        }
    }
}
