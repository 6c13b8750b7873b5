using System.Collections.Generic;
using AyaNova.Biz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PickList;

/// <summary>
/// Contract names pick list
/// customers, techs or both can have contracts
/// </summary>
internal class ContractPickList : AyaPickList
{
    /// <summary>
    /// Contract pick list over acontract; visible only to roles holding the contract Select right.
    /// </summary>
    public ContractPickList() : base()
    {
        DefaultListAType = AyaType.Contract;
        // The column definitions below qualify every column with the acontract table name, so the
        // table here must match.
        SQLFrom = "from acontract";
        //This is the only "role" I would do for contracts in ui since all roles have contracts tasks
        //but as I may have ui roles globally I'll see if that ends up making more sense
        AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

        JArray fields = new JArray();

        JObject col = new JObject();
        col["fld"] = "contractname";
        fields.Add(col);

        col = new JObject();
        col["fld"] = "contracttags";
        fields.Add(col);

        // Stored as compact JSON, e.g. [{"fld":"contractname"},{"fld":"contracttags"}]. Each fld
        // must equal a FieldKey defined below.
        DefaultTemplate = fields.ToString(Formatting.None);

        //COLUMN DEFINITÍONS FOR UI CONTROL RENDERING
        ColumnDefinitions = new List<AyaPickListFieldDefinition>();
        // Marks which column holds the active flag for this list.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition()
        {
            TKey = "Active",
            FieldKey = "contractactive",
            ColumnDataType = UiFieldDataType.Bool,
            SqlValueColumnName = "acontract.active",
            IsActiveColumn = true
        });
        // The name column also carries the row id, so picking a row yields acontract.id.
        ColumnDefinitions.Add(new AyaPickListFieldDefinition()
        {
            TKey = "Name",
            FieldKey = "contractname",
            ColumnDataType = UiFieldDataType.Text,
            SqlIdColumnName = "acontract.id",
            SqlValueColumnName = "acontract.name",
            IsRowId = true
        });
        ColumnDefinitions.Add(new AyaPickListFieldDefinition()
        {
            TKey = "Tags",
            FieldKey = "contracttags",
            ColumnDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "acontract.tags"
        });
    }
}
