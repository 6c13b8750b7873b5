/*
 * Sets up the unit model pick list: rows come from aunitmodel left-joined to avendor, access is
 * limited to the roles allowed to select unit models, and the default template shows name, vendor
 * and tags. Each fld in the template matches a FieldKey defined in ColumnDefinitions below, e.g.
 * "unitmodeltags".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    internal class UnitModelPickList : AyaPickList
    {
        public UnitModelPickList()
        {
            DefaultListAType = AyaType.UnitModel;
            // The left join keeps models that have no vendor, whose vendor columns are then null.
            SQLFrom = "from aunitmodel left join avendor on (aunitmodel.vendorid=avendor.id)";

            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //With template
            dynamic t = new JArray();
            dynamic o = null;


            //Name
            o = new JObject();
            o.fld = "UnitModelName";
            t.Add(o);

            //Manufacturer
            o = new JObject();
            o.fld = "UnitModelVendorID";
            t.Add(o);

            //Tags
            o = new JObject();
            o.fld = "unitmodeltags";
            t.Add(o);

            DefaultTemplate = t.ToString(Formatting.None);

            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "Active", FieldKey = "unitmodelactive", ColumnDataType = UiFieldDataType.Bool, SqlValueColumnName = "aunitmodel.active", IsActiveColumn = true, });
            // This column is the row id, so each row is identified by aunitmodel.id while the
            // model name is shown.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "UnitModelName", FieldKey = "UnitModelName", ColumnDataType = UiFieldDataType.Text, SqlIdColumnName = "aunitmodel.id", SqlValueColumnName = "aunitmodel.name", IsRowId = true });
            // The vendor column shows the vendor name and carries avendor.id as its id.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { FieldKey = "UnitModelVendorID", TKey = "UnitModelVendorID", ColumnDataType = UiFieldDataType.Text, SqlIdColumnName = "avendor.id", SqlValueColumnName = "avendor.name" });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "Tags", FieldKey = "unitmodeltags", ColumnDataType = UiFieldDataType.Tags, SqlValueColumnName = "aunitmodel.tags" });
        }
    }
}
