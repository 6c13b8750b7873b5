// Stand-in for the desktop client's list of work order scheduled users (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceScheduledUserList : List<WorkorderServiceScheduledUserList.WorkorderServiceScheduledUserListInfo>
    {
        /// <summary>The localized text key of the list's title.</summary>
        public string LocaleKey { get { return GetType().Name; } }

        public class WorkorderServiceScheduledUserListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItemScheduledUser_Label_ID { get; set; }
            public DateTime LT_WorkorderItemScheduledUser_Label_StartDate { get; set; }
            public GridNameValueCellItem LT_WorkorderItemScheduledUser_Label_UserID { get; set; }
        }
    }
}
