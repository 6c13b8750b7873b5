/*
 * Defines the part assembly list over the single table apartassembly with no joins. It sets the
 * roles from the PartAssembly type, one starting column sorted on the name, the name, notes,
 * active and tags fields, and sixteen custom fields. The name field is the row id and links each
 * row to its PartAssembly record.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class PartAssemblyDataList : DataListProcessingBase
    {
        public PartAssemblyDataList(long translationId)
        {
            // The AType chosen here is also the key for the role lookup on the next line.
            DefaultListAType = AyaNova.Biz.AyaType.PartAssembly;
            // With no joins, every field reads from apartassembly, and there is exactly one output
            // row per part assembly row.
            SQLFrom = "from apartassembly";
            AyaNova.Biz.BizRoleSet Roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType); AllowedRoles=Roles.ReadFullRecord | Roles.Change;
            // A single default column. The lower-case "partassemblyname" is the FieldKey, while
            // "PartAssemblyName" is only the translation key, so references must use the
            // lower-case form.
            DefaultColumns =  new System.Collections.Generic.List<string>(new string[] { "partassemblyname" } );
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>(new KeyValuePair<string, string>[]{ 
                new KeyValuePair<string, string>("partassemblyname","+")});
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            // As the row id, this field carries apartassembly.id alongside the name, so each row
            // is tied to its record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyName", FieldKey = "partassemblyname", AType = AyaNova.Biz.AyaType.PartAssembly, UiFieldDataType = Biz.UiFieldDataType.Text, SqlIdColumnName = "apartassembly.id", SqlValueColumnName = "apartassembly.name", IsRowId = true });
            // The notes FieldKey is the unprefixed "Notes", unlike the "partassembly..." keys used
            // elsewhere in this list, so lookups by key must use that exact string.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyNotes", FieldKey = "Notes", UiFieldDataType = Biz.UiFieldDataType.Text, SqlValueColumnName = "apartassembly.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "partassemblyactive", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "apartassembly.active" });
            // Tags read from apartassembly.tags under the FieldKey "partassemblytags", while the
            // translation key stays the shared "Tags".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "partassemblytags", UiFieldDataType = Biz.UiFieldDataType.Tags, SqlValueColumnName = "apartassembly.tags" });

            // All sixteen custom fields share apartassembly.customfields and are told apart only
            // by their FieldKey, partassemblycustom1 to partassemblycustom16. Each one is excluded
            // from filtering and sorting.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom1", FieldKey = "partassemblycustom1", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom2", FieldKey = "partassemblycustom2", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom3", FieldKey = "partassemblycustom3", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom4", FieldKey = "partassemblycustom4",IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom5", FieldKey = "partassemblycustom5", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom6", FieldKey = "partassemblycustom6", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom7", FieldKey = "partassemblycustom7", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom8", FieldKey = "partassemblycustom8", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom9", FieldKey = "partassemblycustom9", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom10", FieldKey = "partassemblycustom10", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom11", FieldKey = "partassemblycustom11", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom12", FieldKey = "partassemblycustom12", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom13", FieldKey = "partassemblycustom13", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom14", FieldKey = "partassemblycustom14", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom15", FieldKey = "partassemblycustom15", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartAssemblyCustom16", FieldKey = "partassemblycustom16", IsCustomField=true, IsFilterable=false, IsSortable=false,  SqlValueColumnName = "apartassembly.customfields" });

        }
    }
}
