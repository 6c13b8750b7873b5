using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.PickList
{
    /// <summary>
    /// Pick list of tax codes with the same columns and default template as the service rate list,
    /// but with no variants.
    /// </summary>
    internal class TaxCodePickList : AyaPickList
    {
        public TaxCodePickList()
        {
            //INIT
            //from
            //Note: For arrays bounding to a list for report it ends up being a list that uses fill alias which means you must use the same alias as the field name or the field won't bind to the list
            this.DefaultListAType = AyaType.TaxCode;
            // Each column's SQL names below are qualified with "ataxcode", so they must change
            // with this table name.
            this.SQLFrom = "from ataxcode";
            this.AllowedRoles = BizRoles.GetRoleSet(this.DefaultListAType).Select;

            //DEFAULT TEMPLATE

            JArray ja = new JArray();
            JObject jo;

            //Name
            jo = new JObject();
            // Template "fld" values must match a column's FieldKey exactly, so "Name" and "Tags"
            // here follow the keys defined below.
            jo.Add("fld", "Name");
            ja.Add(jo);

            //Tags
            jo = new JObject();
            jo.Add("fld", "Tags");
            ja.Add(jo);

            //done!
            this.DefaultTemplate = ja.ToString(Formatting.None);

            //COLUMN DEFINITIONS

            //NOTE:
            //the sql defined here is commented out in the sql constructor
            //when using full custom sql it must be defined
            //--

            this.ColumnDefinitions = new List<AyaPickListFieldDefinition>();

            //Active
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "Active",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "ataxcode.active",
                IsActiveColumn = true
            });

            //Name
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "Name",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "ataxcode.id",
                SqlValueColumnName = "ataxcode.name",
                IsRowId = true
            });

            //Tags
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "Tags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "ataxcode.tags"
            });

        }

    }
}
