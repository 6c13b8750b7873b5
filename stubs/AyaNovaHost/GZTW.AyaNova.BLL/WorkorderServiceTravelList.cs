// Stand-in for the desktop client's list of work order travel (GZTW.AyaNova.BLL, can't be had): the rows a host passes
// to a plug-in.
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceTravelList : List<WorkorderServiceTravelList.WorkorderServiceTravelListInfo>
    {
        /// <summary>The localized text key of the list's title.</summary>
        public string LocaleKey { get { return GetType().Name; } }

        public class WorkorderServiceTravelListInfo
        {
            public GridNameValueCellItem LT_O_Workorder { get; set; }
            public Guid LT_WorkorderItem_Label_ID { get; set; }
            public Guid LT_WorkorderItemTravel_Label_ID { get; set; }
            public DateTime LT_WorkorderItemTravel_Label_TravelStartDate { get; set; }
        }
    }
}
