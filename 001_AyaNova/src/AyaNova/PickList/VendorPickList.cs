using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    /// <summary>
    /// Pick list for choosing a vendor, built over the avendor table with name and tags shown by
    /// default and the active flag as a filter column.
    /// </summary>
    internal class VendorPickList : AyaPickList
    {
        public VendorPickList()
        {
            //abilities
            DefaultListAType = AyaType.Vendor;
            //From statement
            SQLFrom = "from avendor";

            //Roles allowed to use this pick list type
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //DEFAULT LISTING COLUMNS
            dynamic ja = new JArray();
            // Declared dynamic so fld can be set as a JSON property; each column gets a fresh
            // JObject, since re-adding the same one would alter the earlier entry.
            dynamic jo;
            jo = new JObject();
            jo.fld = "vendorname";
            ja.Add(jo);
            jo = new JObject();
            jo.fld = "vendortags";
            ja.Add(jo);

            //required to use the .ToString() on this
            DefaultTemplate = ja.ToString(Formatting.None);

            //Allowable flds, start with the flds from the saved default list, they can change that with their own.
            ColumnDefinitions = new List<AyaPickListFieldDefinition>();


            // Marked as the active column; it is not in the default template, so it serves the
            // list's own logic rather than display.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "vendoractive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "avendor.active",
                IsActiveColumn = true
            });


            // The row id column: SqlIdColumnName supplies the vendor id returned when a name is
            // picked, while the value column supplies the shown text.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "vendorname",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "avendor.id",
                SqlValueColumnName = "avendor.name",
                IsRowId = true
            });

            // FieldKey must match the "vendortags" entry written into the default template above,
            // or that template column cannot be resolved.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "vendortags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "avendor.tags"
            });
        }
    }
}
