// Stand-in for the desktop client's memo list (GZTW.AyaNova.BLL, can't be had): the rows a host passes to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class MemoList : List<MemoList.MemoListInfo>
    {
        public class MemoListInfo
        {
            public Guid ID { get; set; }
        }
    }
}
