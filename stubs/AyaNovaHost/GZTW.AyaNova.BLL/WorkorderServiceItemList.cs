// Stand-in for the desktop client's list of work order items (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceItemList : List<WorkorderServiceItemList.WorkorderServiceItemListInfo>
    {
        public class WorkorderServiceItemListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItem_Label_ID { get; set; }
        }
    }
}
