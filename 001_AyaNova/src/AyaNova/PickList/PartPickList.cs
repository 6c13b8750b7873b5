/*
 * Configures the pick list for parts: the constructor sets the object type, the SQL FROM clause,
 * the roles allowed to read it, a default display template and the column definitions. The FROM
 * clause joins the vendor table three times under separate aliases, so a part's manufacturer,
 * wholesaler and alternative wholesaler each come from their own join. The column definitions then
 * refer to those aliases and to the part table. Every value is fixed at construction, and all of
 * it lives in members inherited from AyaPickList.
 */
using AyaNova.Biz;

namespace AyaNova.PickList;

internal class PartPickList : AyaPickList
{
    public PartPickList()
    {
        DefaultListAType = AyaType.Part;
        // The joins are left joins, so a part with no manufacturer or wholesaler still appears.
        // The aliases amanufacturer, awholesaler and aalternativewholesaler are the names the
        // vendor columns below must use. The trailing space keeps the clause apart from any text
        // appended after it.
        SQLFrom = "from apart left join avendor as amanufacturer on (apart.manufacturerid = amanufacturer.id) left join avendor as awholesaler on (apart.wholesalerid = awholesaler.id) left join avendor as aalternativewholesaler on (apart.alternativewholesalerid = aalternativewholesaler.id) ";
        AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;
        // Serialized without formatting, this gives the compact string
        // [{"fld":"PartName"},{"fld":"PartManufacturerID"},{"fld":"parttags"}]. Each "fld" value
        // equals the FieldKey of a column defined below, including the lowercase "parttags".
        DefaultTemplate = new Newtonsoft.Json.Linq.JArray{
            new Newtonsoft.Json.Linq.JObject{
                        {
                            "fld", "PartName"
                        }
                    },
            new Newtonsoft.Json.Linq.JObject{
                        {
                            "fld", "PartManufacturerID"
                        }
                    },
                    new Newtonsoft.Json.Linq.JObject{
                        {
                            "fld", "parttags"
                        }
                    }

    }
    .ToString(Newtonsoft.Json.Formatting.None);


        //COLUMNS
        ColumnDefinitions = new List<AyaPickListFieldDefinition>();
        // The active flag is marked with IsActiveColumn. Its FieldKey is "partactive", while its
        // TKey is the plain "Active".
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "Active",
            FieldKey = "partactive",
            ColumnDataType = UiFieldDataType.Bool,
            SqlValueColumnName = "apart.active",
            IsActiveColumn = true
        });

        // The part name is the row-id column: it carries apart.id as its id and apart.name as the
        // shown value.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartName",
            FieldKey = "PartName",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "apart.id",
            SqlValueColumnName = "apart.name",
            IsRowId = true,
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartDescription",
            FieldKey = "PartDescription",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.description"
        });


        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartManufacturerNumber",
            FieldKey = "PartManufacturerNumber",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.manufacturernumber"
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartWholesalerNumber",
            FieldKey = "PartWholesalerNumber",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.wholesalernumber"
        });


        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartAlternativeWholesalerNumber",
            FieldKey = "PartAlternativeWholesalerNumber",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.alternativewholesalernumber"
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "UnitOfMeasure",
            FieldKey = "UnitOfMeasure",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.unitofmeasure"
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "PartUPC",
            FieldKey = "PartUPC",
            ColumnDataType = UiFieldDataType.Text,
            SqlValueColumnName = "apart.upc"
        });

        // Both the id and the name come from the amanufacturer join, so they are null for a part
        // with no manufacturer. The two wholesaler columns after this follow the same pattern with
        // their own aliases.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            FieldKey = "PartManufacturerID",
            TKey = "PartManufacturerID",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "amanufacturer.id",
            SqlValueColumnName = "amanufacturer.name",
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            FieldKey = "PartWholesalerID",
            TKey = "PartWholesalerID",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "awholesaler.id",
            SqlValueColumnName = "awholesaler.name",
        });

        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            FieldKey = "PartAlternativeWholesalerID",
            TKey = "PartAlternativeWholesalerID",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "aalternativewholesaler.id",
            SqlValueColumnName = "aalternativewholesaler.name",
        });

        // The tags column uses the Tags data type and the FieldKey "parttags", which is the key
        // the default template refers to.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "parttags",
            ColumnDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "apart.tags"
        });
    }
}
