/*
 * Describes the loan unit pick list. Queries read from the aloanunit table, and access is limited
 * to the roles allowed to select loan units. The default template shows name, serial and tags, and
 * four columns are defined. GetVariantCriteria turns a variant string into an SQL condition on
 * workorderitemloanid.
 */
using System;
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
    internal class LoanUnitPickList : AyaPickList, IAyaPickListVariant
    {

        public LoanUnitPickList()
        {

            DefaultListAType = AyaType.LoanUnit;

            SQLFrom = @"from aloanunit";

            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            dynamic jFields = new JArray();
            dynamic jFld = null;

            jFld = new JObject();
            jFld.fld = "LoanUnitName";
            jFields.Add(jFld);

            jFld = new JObject();
            jFld.fld = "LoanUnitSerial";
            jFields.Add(jFld);

            jFld = new JObject();
            jFld.fld = "Tags";
            jFields.Add(jFld);

            // Serializes without indentation, giving
            // [{"fld":"LoanUnitName"},{"fld":"LoanUnitSerial"},{"fld":"Tags"}]. Each fld value
            // equals a FieldKey defined below, and Active is defined but left out of the template.
            DefaultTemplate = ((JArray)jFields).ToString(Formatting.None);

            //define fields available
            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            // Flagged as the active column, backed by the boolean aloanunit.active.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "Active",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aloanunit.active",
                IsActiveColumn = true
            });

            // The only column with an id column and IsRowId set, so aloanunit.id is paired with
            // the name shown.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "LoanUnitName",
                FieldKey = "LoanUnitName",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aloanunit.id",
                SqlValueColumnName = "aloanunit.name",
                IsRowId = true
            });


            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "LoanUnitSerial",
                FieldKey = "LoanUnitSerial",
                ColumnDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aloanunit.serial"
            });



            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "Tags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aloanunit.tags"
            });
        }



        /// <summary>
        /// An empty or whitespace variant yields an empty string, meaning no extra condition, and a
        /// variant without any colon throws ArgumentOutOfRangeException. Otherwise the text between
        /// the first colon and the next colon, if any, is read as a former id. So "x:42" gives
        /// "workorderitemloanid is null or id=42", while "x:", "x:abc" and "x:0" leave the id at 0
        /// and give only "workorderitemloanid is null".
        /// </summary>
        public string GetVariantCriteria(string variant)
        {
            if (String.IsNullOrWhiteSpace(variant)) return String.Empty;
            //non-null variant
            if (!variant.Contains(":")) throw new ArgumentOutOfRangeException("LoanUnitPickList variant specified \"" + variant + "\" not valid, missing preselect id");
            string[] split = variant.Split(":");
            long iFormerId = 0;
            if (!string.IsNullOrWhiteSpace(split[1]))
                long.TryParse(split[1], out iFormerId);
            // A nonzero id widens the condition so that the row with that id also matches, even
            // when its workorderitemloanid is set.
            if (iFormerId != 0)
                return $"workorderitemloanid is null or id={iFormerId}";
            return "workorderitemloanid is null";
        }


    }
}
