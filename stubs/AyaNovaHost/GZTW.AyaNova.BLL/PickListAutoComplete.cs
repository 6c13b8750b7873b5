// Stand-in for the desktop client's auto-complete pick list (GZTW.AyaNova.BLL, can't be had): the records of one
// kind ("contract", "loanitem", "unitmodel", "vendor", "headoffice", "project" read "Contracts", "LoanItems",
// "UnitModels", "Vendors", "HeadOffices", "Projects") whose
// name holds the text ("**" = all).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class PickListAutoComplete : List<PickListAutoComplete.PickListAutoCompleteInfo>
    {
        static readonly Dictionary<string, string> Sections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "contract", "Contracts" }, { "loanitem", "LoanItems" }, { "unitmodel", "UnitModels" }, { "vendor", "Vendors" },
            { "headoffice", "HeadOffices" }, { "project", "Projects" }
        };

        public static PickListAutoComplete GetList(string text, string kind)
        {
            var list = new PickListAutoComplete();
            foreach (JToken r in HostData.Records(Sections[kind]))
            {
                string name = (string)r["Name"] ?? "";
                if (text == "**" || name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    list.Add(new PickListAutoCompleteInfo { ID = (Guid)r["ID"], Name = name });
            }
            return list;
        }

        public struct PickListAutoCompleteInfo
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
        }
    }
}
