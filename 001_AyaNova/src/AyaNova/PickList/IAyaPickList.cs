using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    /// <summary>
    /// A pick list definition: its SQL, the columns a template may show, roles and default template.
    /// </summary>
    internal interface IAyaPickList
    {
        string SQLFrom { get; set; }
        List<AyaPickListFieldDefinition> ColumnDefinitions { get; set; }
        AuthorizationRoles AllowedRoles { get; set; }
        AyaType DefaultListAType { get; set; }
        string DefaultTemplate { get; set; }
        List<string> GetFieldListFromTemplate(JArray template);
    }
}
