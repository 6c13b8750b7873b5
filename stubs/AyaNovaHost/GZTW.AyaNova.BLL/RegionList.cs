// Stand-in for the desktop client's region list (GZTW.AyaNova.BLL, can't be had): the data file's "Regions"
// records {"ID", "Name"}.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class RegionList : List<RegionList.RegionListInfo>
    {
        public static RegionList GetList(string criteriaXml)
        {
            var list = new RegionList();
            foreach (JToken r in HostData.Records("Regions"))
                list.Add(new RegionListInfo { LT_Region_Label_Name = HostRecords.Cell(r, "ID", "Name") });
            return list;
        }

        public struct RegionListInfo
        {
            public GridNameValueCellItem LT_Region_Label_Name { get; set; }
        }
    }
}
