/*
 * Configures the unit pick list: the tables it reads, the roles that may use it, its default
 * visible columns and every column it can show or search. GetVariantCriteria turns an optional
 * variant string into an extra SQL condition. The constructor only fills fields inherited from
 * AyaPickList. GetVariantCriteria stands apart from it and returns either a where-clause fragment
 * or an empty string when no filter applies. Units are read from aunit, with their model and that
 * model's vendor joined in.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    internal class UnitPickList : AyaPickList, IAyaPickListVariant
    {
        public UnitPickList()
        {
            DefaultListAType = AyaType.Unit;

            // Left joins keep units that have no model, or whose model has no vendor; the model
            // and vendor columns then come back null.
            SQLFrom = "from aunit left join aunitmodel on (aunit.unitmodelid=aunitmodel.id) left join avendor on (aunitmodel.vendorid=avendor.id) ";
            AllowedRoles = Biz.BizRoles.GetRoleSet(DefaultListAType).Select;
            // The default template is a compact JSON array of field keys. Each fld value matches a
            // FieldKey in ColumnDefinitions below, so renaming one means renaming the other.
            DefaultTemplate = new JArray() {
                new JObject(){
                    { "fld", "UnitSerial"}
                },
                new JObject(){
                    { "fld", "UnitModelName"}
                },
                new JObject(){
                    { "fld", "UnitModelVendorID"}
                },
                new JObject(){
                    { "fld", "Tags"}
                }
            }.ToString(Newtonsoft.Json.Formatting.None);

            //COLUMN DEFINITIONS
            ColumnDefinitions = new List<AyaPickListFieldDefinition>() {
            //row active
            new AyaPickListFieldDefinition{ TKey = "Active", FieldKey ="unitactive" , ColumnDataType=UiFieldDataType.Bool, SqlValueColumnName="aunit.active", IsActiveColumn=true},
            //serial
            new AyaPickListFieldDefinition{ TKey = "UnitSerial", FieldKey ="UnitSerial" , ColumnDataType=UiFieldDataType.Text, SqlIdColumnName="aunit.id", SqlValueColumnName="aunit.serial",
            IsRowId=true},
            //model name
            new AyaPickListFieldDefinition{FieldKey="UnitModelName", TKey="UnitModelName", ColumnDataType=UiFieldDataType.Text,SqlIdColumnName="aunitmodel.id", SqlValueColumnName="aunitmodel.name"  },
             //model vendor
            new AyaPickListFieldDefinition{FieldKey="UnitModelVendorID", TKey="UnitModelVendorID", ColumnDataType=UiFieldDataType.Text,SqlIdColumnName="avendor.id", SqlValueColumnName="avendor.name"  },
            ////description
            new AyaPickListFieldDefinition{ TKey = "UnitDescription", FieldKey ="UnitDescription" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="aunit.description"},
            ////text
            new AyaPickListFieldDefinition{ TKey = "UnitText1", FieldKey ="UnitText1" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="aunit.text1"},
            new AyaPickListFieldDefinition{ TKey = "UnitText2", FieldKey ="UnitText2" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="aunit.text2"},
            new AyaPickListFieldDefinition{ TKey = "UnitText3", FieldKey ="UnitText3" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="aunit.text3"},
            new AyaPickListFieldDefinition{ TKey = "UnitText4", FieldKey ="UnitText4" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="aunit.text4"},
            //tags
            new AyaPickListFieldDefinition{ TKey = "Tags", FieldKey ="Tags" , ColumnDataType=UiFieldDataType.Tags, SqlValueColumnName="aunit.tags"}
            };
        }


        /// <summary>
        /// Returns a SQL condition for the variant, or an empty string meaning no extra filter.
        /// Only the customerid key is recognised. For example "customerid:42" gives
        /// "aunit.customerid = 42", while "customerid:0", "customerid:" and "other:5" all give an
        /// empty string.
        /// </summary>
        public string GetVariantCriteria(string variant)
        {
            if (string.IsNullOrWhiteSpace(variant)) { return string.Empty; }
            // A non-blank variant without a colon is rejected with an exception rather than
            // ignored.
            if (!variant.Contains(":"))
                throw new System.ArgumentOutOfRangeException("UnitPickList variant required to be format 'customerid:idvalue' if specified");
            // Only the first two parts are read, so anything after a second colon is dropped.
            var parsedVariant = variant.Split(":", StringSplitOptions.None);
            var recordIdString = parsedVariant[0];
            switch (recordIdString)
            {
                case $"customerid":
                    if (string.IsNullOrWhiteSpace(parsedVariant[1]) || parsedVariant[1] == $"0") return string.Empty;
                    // Non-numeric values such as "customerid:abc" throw; only the parsed long, not
                    // the raw text, is written into the SQL fragment.
                    if (!long.TryParse(parsedVariant[1], out long customerId))
                        throw new System.ArgumentOutOfRangeException("UnitPickList variant customerid value must be numeric");
                    return $"aunit.customerid = {customerId}";
                default:
                    return string.Empty;
            }
        }


    }
}
