// Stand-in for the desktop client's list of work order parts (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServicePartList : List<WorkorderServicePartList.WorkorderServicePartListInfo>
    {
        public class WorkorderServicePartListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItem_Label_ID { get; set; }
            public Guid LT_WorkorderItemPart_Label_ID { get; set; }
        }
    }
}
