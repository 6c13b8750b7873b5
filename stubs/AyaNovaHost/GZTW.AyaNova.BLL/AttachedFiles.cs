// Stand-in for the desktop client's AttachedFile collection (GZTW.AyaNova.BLL, can't be had): the data file's "Files" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class AttachedFiles : List<AttachedFile>
    {
        public static AttachedFiles GetItems(Guid rootObjectId)
        {
            var list = new AttachedFiles();
            list.AddRange(HostRecords.All<AttachedFile>("Files").Where(x => x.RootObjectID == rootObjectId));
            return list;
        }
    }
}
