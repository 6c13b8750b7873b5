// Stand-in for the desktop client's work order list (GZTW.AyaNova.BLL, can't be had): rows from the data file's
// "Workorders" and "ClientList" records.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderServiceList : List<WorkorderServiceList.WorkorderServiceListInfo>
    {
        public static WorkorderServiceList GetListForSingleItem(Guid workorderID)
        {
            WorkorderServiceList list = new WorkorderServiceList();
            Workorder w = Workorder.GetItemNoMRU(workorderID);
            JToken c = HostData.Records("ClientList").FirstOrDefault(r => (Guid)r["ID"] == w.ClientID);
            list.Add(new WorkorderServiceListInfo
            {
                LT_O_Client = new GridNameValueCellItem(w.ClientID, c == null ? "" : (string)c["Name"]),
                LT_O_Workorder = new GridNameValueCellItem(w.ID, w.WorkorderService.ServiceNumber.ToString())
            });
            return list;
        }

        public class WorkorderServiceListInfo
        {
            public GridNameValueCellItem LT_O_Client { get; set; }
            public GridNameValueCellItem LT_O_Workorder { get; set; }
        }
    }
}
