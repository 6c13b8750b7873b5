/*
 * Sets up the head office pick list: the constructor fills in the list's type, its SQL FROM
 * clause, its allowed roles, a default template and the column definitions. Each "fld" in the
 * template matches a FieldKey in ColumnDefinitions.
 */
using System.Collections.Generic;
using AyaNova.Biz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Head Office names pick list
    /// </summary>
    internal class HeadOfficePickList : AyaPickList
    {
        public HeadOfficePickList() : base()
        {
            DefaultListAType = AyaType.HeadOffice;
            SQLFrom = "from aheadoffice";
            // Access uses the Select role set of the head office type.
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;
            JArray fields = new JArray();

            JObject col = new JObject();
            col["fld"] = "headofficename";
            fields.Add(col);

            col = new JObject();
            col["fld"] = "headofficetags";
            fields.Add(col);

            // Serialized without whitespace, the template reads
            // [{"fld":"headofficename"},{"fld":"headofficetags"}], so it shows name and tags but
            // not the active flag.
            DefaultTemplate = fields.ToString(Formatting.None);
            //COLUMN DEFINITÍONS FOR UI CONTROL RENDERING
            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            // IsActiveColumn marks aheadoffice.active as the column holding each row's active
            // state.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "headofficeactive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aheadoffice.active",
                IsActiveColumn = true
            });
            // IsRowId makes this column the row's identity, so it carries both aheadoffice.id and
            // aheadoffice.name.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Name",
                FieldKey = "headofficename",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name",
                IsRowId = true
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "headofficetags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aheadoffice.tags"
            });
        }
    }
}
