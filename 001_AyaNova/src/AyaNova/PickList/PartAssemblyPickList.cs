/*
 * Describes the part assembly pick list. Queries read from the apartassembly table, and access is
 * limited to the roles allowed to select part assemblies. The default template shows name and
 * tags, and three columns are defined.
 */
using System.Collections.Generic;
using AyaNova.Util;
using AyaNova.Biz;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace AyaNova.PickList
{
    internal class PartAssemblyPickList : AyaPickList
    {

        public PartAssemblyPickList()
        {

            DefaultListAType = AyaType.PartAssembly;

            SQLFrom = @"from apartassembly";

            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            dynamic jFields = new JArray();
            dynamic jFld = null;

            jFld = new JObject();
            jFld.fld = "partassemblyname";
            jFields.Add(jFld);

            jFld = new JObject();
            jFld.fld = "partassemblytags";
            jFields.Add(jFld);

            // Produces [{"fld":"partassemblyname"},{"fld":"partassemblytags"}]. These fld values
            // match the FieldKey of the column definitions below rather than their TKey.
            DefaultTemplate = ((JArray)jFields).ToString(Formatting.None);

            //define fields available
            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            // Flagged as the active column, backed by apartassembly.active, and left out of the
            // default template.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "partassemblyactive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "apartassembly.active",
                IsActiveColumn = true
            });

            // The row id column: apartassembly.id is paired with the displayed name.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Name",
                FieldKey = "partassemblyname",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "apartassembly.id",
                SqlValueColumnName = "apartassembly.name",
                IsRowId = true
            });

            // Tags column, read from apartassembly.tags and typed as Tags rather than Text.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "partassemblytags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apartassembly.tags"
            });
        }

    }
}
