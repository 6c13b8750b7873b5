// Stand-in for the desktop client's part list (GZTW.AyaNova.BLL, can't be had): the data file's "Parts" records;
// a criteria that names an id keeps the parts whose "PartAssemblyID" is that id.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PartList : List<PartList.PartListInfo>
    {
        public static PartList GetList(string criteriaXml)
        {
            Guid? assembly = HostRecords.CriteriaId(criteriaXml);
            var list = new PartList();
            foreach (JToken r in HostData.Records("Parts"))
                if (assembly == null || (Guid?)r["PartAssemblyID"] == assembly)
                    list.Add(new PartListInfo { LT_O_Part = HostRecords.Cell(r, "ID", "Name") });
            return list;
        }

        public struct PartListInfo
        {
            public GridNameValueCellItem LT_O_Part { get; set; }
        }
    }
}
