/*
 * Describes the loan unit list by filling in the inherited list settings in the constructor: the
 * SQL FROM clause, which roles may open the list, the starting columns and sort, and one field
 * definition per column a user can show. Each field pairs a translation key (TKey) with a FieldKey
 * and the SQL column that supplies its value. An optional id column turns a value into a link to a
 * record of the given AType. Loan unit rows are joined to their shadow unit and, through the loan
 * record and work order item, to the work order that currently holds them.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class LoanUnitDataList : DataListProcessingBase
    {
        /// <summary>
        /// Does all its work in the constructor. The names in DefaultColumns and DefaultSortBy must
        /// match a FieldKey in FieldDefinitions, so renaming a FieldKey means updating those lists
        /// too.
        /// </summary>
        public LoanUnitDataList(long translationId)
        {
            DefaultListAType = AyaNova.Biz.AyaType.LoanUnit;
            // Every join is a LEFT JOIN, so a loan unit with no shadow unit or no current loan
            // still returns a row, with nulls in the joined columns. The loan chain runs loan
            // unit, then work order item loan (wil), then work order item (wi), then work order
            // (w), and each alias is referenced by the field definitions below.
            SQLFrom = @"from aloanunit left join aunit as shadowunit on (aloanunit.unitid=shadowunit.id) left join aworkorderitemloan as wil on (aloanunit.workorderitemloanid=wil.id)  left join aworkorderitem as wi on (wil.workorderitemid=wi.id)left join aworkorder as w on (wi.workorderid=w.id)";
            // The allowed roles are the union, by bitwise OR, of the full-record read roles and
            // the change roles defined for the LoanUnit type.
            AyaNova.Biz.BizRoleSet Roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType); AllowedRoles = Roles.ReadFullRecord | Roles.Change;
            // These four entries are FieldKeys, not translation keys. They happen to be identical
            // here because each field uses the same string for both.
            DefaultColumns = new System.Collections.Generic.List<string>(new string[] { "LoanUnitName", "LoanUnitSerial", "LoanUnitCurrentWorkOrderItemLoan", "LoanUnitShadowUnit" });
            // Rows start sorted on the name field with the "+" direction marker.
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>(new KeyValuePair<string, string>[]{
                new KeyValuePair<string, string>("LoanUnitName","+")});
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            // This is the only field marked as the row id. It carries aloanunit.id alongside the
            // name, so each row is tied to its loan unit record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitName", FieldKey = "LoanUnitName", AType = AyaNova.Biz.AyaType.LoanUnit, UiFieldDataType = Biz.UiFieldDataType.Text, SqlIdColumnName = "aloanunit.id", SqlValueColumnName = "aloanunit.name", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitSerial", FieldKey = "LoanUnitSerial", UiFieldDataType = Biz.UiFieldDataType.Text, SqlValueColumnName = "aloanunit.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitNotes", FieldKey = "LoanUnitNotes", UiFieldDataType = Biz.UiFieldDataType.Text, SqlValueColumnName = "aloanunit.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "Active", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "aloanunit.active" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "Tags", UiFieldDataType = Biz.UiFieldDataType.Tags, SqlValueColumnName = "aloanunit.tags" });
			// Shows the work order's serial but links through wil.id to the work order item loan
			// record, not to the work order. When the unit is not out on loan, the left joins
			// produce nulls and the cell is empty.
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "LoanUnitCurrentWorkOrderItemLoan", TKey = "LoanUnitCurrentWorkOrderItemLoan", UiFieldDataType = Biz.UiFieldDataType.Integer, AType = AyaNova.Biz.AyaType.WorkOrderItemLoan, SqlIdColumnName = "wil.id", SqlValueColumnName = "w.serial" });
			// The six rate fields read plain money columns from aloanunit and take no id or AType,
			// so they are shown as values and not as links.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateDay", FieldKey = "LoanUnitRateDay", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.rateday" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateHalfDay", FieldKey = "LoanUnitRateHalfDay", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.ratehalfday" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateHour", FieldKey = "LoanUnitRateHour", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.ratehour" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateMonth", FieldKey = "LoanUnitRateMonth", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.ratemonth" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateWeek", FieldKey = "LoanUnitRateWeek", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.rateweek" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitRateYear", FieldKey = "LoanUnitRateYear", UiFieldDataType = Biz.UiFieldDataType.Money, SqlValueColumnName = "aloanunit.rateyear" });
			// Displays the shadow unit's serial, not its name, and links to the Unit record
			// through shadowunit.id.
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "LoanUnitShadowUnit", TKey = "LoanUnitShadowUnit", UiFieldDataType = Biz.UiFieldDataType.Text, AType = AyaNova.Biz.AyaType.Unit, SqlIdColumnName = "shadowunit.id", SqlValueColumnName = "shadowunit.serial" });
			// All sixteen custom fields read the same aloanunit.customfields column, and only the
			// FieldKey (loanunitcustom1 to loanunitcustom16) tells them apart. None of them can be
			// filtered or sorted. Their FieldKeys are lower case while their TKeys are
			// capitalized, so a reference to one of these fields must use the lower-case form.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom1", FieldKey = "loanunitcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom2", FieldKey = "loanunitcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom3", FieldKey = "loanunitcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom4", FieldKey = "loanunitcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom5", FieldKey = "loanunitcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom6", FieldKey = "loanunitcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom7", FieldKey = "loanunitcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom8", FieldKey = "loanunitcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom9", FieldKey = "loanunitcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom10", FieldKey = "loanunitcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom11", FieldKey = "loanunitcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom12", FieldKey = "loanunitcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom13", FieldKey = "loanunitcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom14", FieldKey = "loanunitcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom15", FieldKey = "loanunitcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LoanUnitCustom16", FieldKey = "loanunitcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aloanunit.customfields" });

		}
    }
}
