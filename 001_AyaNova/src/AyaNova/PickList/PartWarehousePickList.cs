/*
 * Configures the pick list for part warehouses, reading a single table with no joins. It defines
 * three columns: the active flag, the name as row id, and tags. Its roles come from the
 * PartWarehouse role set, and its default template shows the name and the tags.
 */
using AyaNova.Biz;

namespace AyaNova.PickList;

internal class PartWarehousePickList : AyaPickList
{
    public PartWarehousePickList()
    {
        DefaultListAType = AyaType.PartWarehouse;
        // There are no joins, so every column below reads straight from apartwarehouse.
        SQLFrom = "from apartwarehouse";
        AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

        // The compact result is [{"fld":"PartWarehouseName"},{"fld":"Tags"}]. These names match
        // the FieldKeys defined at 180 and 190.
        DefaultTemplate = new Newtonsoft.Json.Linq.JArray{
           new Newtonsoft.Json.Linq.JObject{
                        {
                            "fld", "PartWarehouseName"
                        }
                    },
                    new Newtonsoft.Json.Linq.JObject{
                        {
                            "fld", "Tags"
                        }
                    }

    }
    .ToString(Newtonsoft.Json.Formatting.None);

        //COLUMNS
        ColumnDefinitions = new List<AyaPickListFieldDefinition>();
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "Active",
            FieldKey = "Active",
            ColumnDataType = UiFieldDataType.Bool,
            SqlValueColumnName = "apartwarehouse.active",
            IsActiveColumn = true
        });

        // The name column is also the row id, taking its id from apartwarehouse.id.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartWarehouseName",
            FieldKey = "PartWarehouseName",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "apartwarehouse.id",
            SqlValueColumnName = "apartwarehouse.name",
            IsRowId = true,
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "Tags",
            ColumnDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "apartwarehouse.tags"
        });
    }
}
