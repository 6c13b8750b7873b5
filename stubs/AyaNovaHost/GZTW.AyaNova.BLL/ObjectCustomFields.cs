// Stand-in for the desktop client's ObjectCustomField collection (GZTW.AyaNova.BLL, can't be had): the data file's "ObjectCustomFields" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ObjectCustomFields : List<ObjectCustomField>
    {
        public static ObjectCustomFields GetItems(string objectName)
        {
            var list = new ObjectCustomFields();
            list.AddRange(HostRecords.All<ObjectCustomField>("ObjectCustomFields").Where(x => x.ObjectName == objectName));
            return list;
        }
    }
}
