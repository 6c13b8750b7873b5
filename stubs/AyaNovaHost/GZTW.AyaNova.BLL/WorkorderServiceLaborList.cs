// Stand-in for the desktop client's list of work order labor (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceLaborList : List<WorkorderServiceLaborList.WorkorderServiceLaborListInfo>
    {
        /// <summary>The localized text key of the list's title.</summary>
        public string LocaleKey { get { return GetType().Name; } }

        public class WorkorderServiceLaborListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItemLabor_Label_ID { get; set; }
            public DateTime LT_WorkorderItemLabor_Label_ServiceStartDate { get; set; }
            public GridNameValueCellItem LT_WorkorderItemLabor_Label_UserID { get; set; }
        }
    }
}
