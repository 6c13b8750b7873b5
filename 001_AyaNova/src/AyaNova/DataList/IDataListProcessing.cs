using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.DataList
{
    /// <summary>
    /// A data list definition: its SQL, fields, roles and defaults (implemented by DataListProcessingBase).
    /// </summary>
    internal interface IDataListProcessing
    {
        string SQLFrom { get; set; }
        List<DataListFieldDefinition> FieldDefinitions { get; set; }
        AuthorizationRoles AllowedRoles { get; set; }
        AyaType DefaultListAType { get; set; }
        List<string> DefaultColumns { get; set; }
        Dictionary<string, string> DefaultSortBy { get; set; }
        void SetListOptionDefaultsIfNecessary(AyaNova.Models.DataListProcessingBase listOptions);
        JArray GenerateReturnListColumns(List<string> columns);
    }
}
