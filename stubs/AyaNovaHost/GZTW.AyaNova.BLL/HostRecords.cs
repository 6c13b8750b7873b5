// Stand-in helper for the desktop client's database reads (GZTW.AyaNova.BLL, can't be had): typed records of a
// data-file section (read by HostData), and the one filter the plug-ins put in their grid criteria (an id).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    internal static class HostRecords
    {
        public static T Get<T>(string section, Guid id)
        {
            JToken r = HostData.Records(section).FirstOrDefault(x => (Guid?)x["ID"] == id);
            if (r == null)
                throw new ApplicationException(section + " record " + id + " not found");
            return r.ToObject<T>();
        }

        public static List<T> All<T>(string section)
        {
            return HostData.Records(section).Select(r => r.ToObject<T>()).ToList();
        }

        /// <summary>The id a grid criteria's WHEREITEM compares with (COMPAREVALUE="{id}"), or null when none.</summary>
        public static Guid? CriteriaId(string criteriaXml)
        {
            Match m = Regex.Match(criteriaXml ?? "", "COMPAREVALUE=\"\\{([0-9A-Fa-f-]{36})\\}\"");
            return m.Success ? new Guid(m.Groups[1].Value) : (Guid?)null;
        }

        public static GridNameValueCellItem Cell(JToken r, string idField, string nameField)
        {
            return new GridNameValueCellItem((Guid?)r[idField] ?? Guid.Empty, (string)r[nameField] ?? "");
        }
    }
}
