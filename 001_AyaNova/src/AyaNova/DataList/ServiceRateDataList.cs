/*
 * Defines a list of service rates drawn from the single aservicerate table, with no joins. The
 * constructor only fills in settings that the base class reads: the default type, the query
 * source, the allowed roles, the default columns and sort, then the field definitions that map
 * each key to a column. Only the Name field carries an id column and a type, so it is the single
 * field that links to a record; the other fields show plain values. Sixteen custom fields all read
 * the same customfields column.
 */
using AyaNova.Util;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Biz;


namespace AyaNova.DataList
{
    /// <summary>
    /// A flat list of service rates read from a single table. It has no internal criteria, so all
    /// rows are visible to any role in the allowed set.
    /// </summary>
    internal class ServiceRateDataList : DataListProcessingBase
    {
        public ServiceRateDataList(long translationId)
        {
            // This is set before the role lookup below because GetRoleSet reads DefaultListAType.
            // Moving the lookup above this line would fetch roles for whatever value the property
            // held before.
            DefaultListAType = AyaType.ServiceRate;
            // Every column in the field definitions below must come from aservicerate, since no
            // other table is joined. A field that reads another table also needs a join added to
            // this clause.
            SQLFrom = "from aservicerate";
            // Visibility follows the service-rate role set: any role that may read the full record
            // or change it.
            var rs = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = rs.ReadFullRecord | rs.Change;

            // Each entry names a field key from the definitions below. For example,
            // "RateUnitChargeDescriptionID" shows the aservicerate.unit column. Notes, tags,
            // account number and the contract-only flag are defined but are not in this default
            // set.
            DefaultColumns =
            new List<string>
            {
                //these are visible when entering view state
                            "Name",
            "Cost",
            "RateCharge",
            "RateUnitChargeDescriptionID",
            "Active",

            };

            // Rows sort by the Name field in the "+" direction. The key must match a defined
            // FieldKey.
            DefaultSortBy = new Dictionary<string, string>
            {//sort and direction for display in view state
                {"Name","+" }
            };


            // A fresh list replaces anything the base class held, so the definitions added below
            // are the only fields this list offers.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // This is the row id, so each row is one service rate, and the Name column links to
            // that rate's record.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "Name",
                AType = AyaType.ServiceRate,
                UiFieldDataType = UiFieldDataType.String,
                SqlIdColumnName = "aservicerate.id",
                SqlValueColumnName = "aservicerate.name",
                IsRowId = true
            });

            // These fields set only a value column, with no id column or type. The cell shows the
            // stored value and does not open a record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateNotes", FieldKey = "ServiceRateNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aservicerate.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Active", FieldKey = "Active", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aservicerate.active" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "Tags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aservicerate.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "RateAccountNumber", FieldKey = "RateAccountNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aservicerate.accountnumber" });
            // Cost and RateCharge both use the Money type but read separate columns, cost and
            // charge.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Cost", FieldKey = "Cost", UiFieldDataType = UiFieldDataType.Money, SqlValueColumnName = "aservicerate.cost" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "RateCharge", FieldKey = "RateCharge", UiFieldDataType = UiFieldDataType.Money, SqlValueColumnName = "aservicerate.charge" });
            // Despite the "ID" in its key, this field is a plain string read from
            // aservicerate.unit. It has no id column and no linked type.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "RateUnitChargeDescriptionID", FieldKey = "RateUnitChargeDescriptionID", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aservicerate.unit" });
            // The TKey and FieldKey differ here. Saved views and filters refer to "ContractOnly",
            // while the label comes from "RateContractRate".
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "RateContractRate", FieldKey = "ContractOnly", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aservicerate.contractonly" });

            //CUSTOM FIELDS
            //These are mapped in the code against the customfields json column in c#
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom1", FieldKey = "ServiceRatecustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            // All sixteen custom fields point at the same customfields column, and each one turns
            // off filtering and sorting. The FieldKey prefix "ServiceRatecustom" differs in case
            // from the TKey, so views refer to the lower-case form.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom2", FieldKey = "ServiceRatecustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom3", FieldKey = "ServiceRatecustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom4", FieldKey = "ServiceRatecustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom5", FieldKey = "ServiceRatecustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom6", FieldKey = "ServiceRatecustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom7", FieldKey = "ServiceRatecustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom8", FieldKey = "ServiceRatecustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom9", FieldKey = "ServiceRatecustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom10", FieldKey = "ServiceRatecustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom11", FieldKey = "ServiceRatecustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom12", FieldKey = "ServiceRatecustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom13", FieldKey = "ServiceRatecustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom14", FieldKey = "ServiceRatecustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom15", FieldKey = "ServiceRatecustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
            // This is the sixteenth and last custom field. A seventeenth would need its own
            // definition in this same pattern, reading aservicerate.customfields.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "ServiceRateCustom16", FieldKey = "ServiceRatecustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aservicerate.customfields" });
        }
    }//eoc
}//eons
