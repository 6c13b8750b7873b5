// Stand-in for the desktop client's list of work order expenses (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceExpenseList : List<WorkorderServiceExpenseList.WorkorderServiceExpenseListInfo>
    {
        public class WorkorderServiceExpenseListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItem_Label_ID { get; set; }
            public Guid LT_WorkorderItemMiscExpense_Label_ID { get; set; }
        }
    }
}
