/*
 * Defines the warehouse list for the shared data list engine, reading from the apartwarehouse
 * table alone. The constructor sets the from clause, the allowed roles, three default columns and
 * a name sort. It then adds field definitions for the name, notes, active flag, tags and sixteen
 * custom fields, and each definition maps a FieldKey to a column of apartwarehouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// Extends only DataListProcessingBase and does not implement IDataListInternalCriteria, so
    /// this list supplies no server-built filters.
    /// </summary>
    internal class PartWarehouseDataList : DataListProcessingBase
    {
        /// <summary>
        /// Each assignment sets a base-class member, and the definitions are appended in the order
        /// shown.
        /// </summary>
        public PartWarehouseDataList(long translationId)
        {
            DefaultListAType = AyaType.PartWarehouse;
            // There are no joined tables, so each row is one warehouse and every column is
            // qualified with apartwarehouse.
            SQLFrom = "from apartwarehouse";

            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the full-read and change role masks for the warehouse type into one mask.
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;//anyone with something other than no rights can do this

            // Each default entry is a FieldKey defined below. Here Active and Tags use the same
            // string for FieldKey and TKey.
            DefaultColumns = new List<string>() { "PartWarehouseName", "Active", "Tags"};
            // The list sorts on the name field with the "+" marker.
            DefaultSortBy = new Dictionary<string, string>() { { "PartWarehouseName", "+" } };

            // A fresh list is created on each construction, and every definition below is appended
            // to it.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // The name doubles as the row id. apartwarehouse.id is its id column, and AType
            // PartWarehouse ties that id to warehouse records.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartWarehouseName",
                FieldKey = "PartWarehouseName",
                AType = AyaType.PartWarehouse,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "apartwarehouse.id",
                SqlValueColumnName = "apartwarehouse.name",
                IsRowId = true
            }
            );

            // Notes can be selected but are not among the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartWarehouseNotes",
                FieldKey = "PartWarehouseNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apartwarehouse.notes"
            }
            );

            // The active flag is a Boolean read directly from apartwarehouse.active.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "Active",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apartwarehouse.active"
            }
           );

            // The Tags data type is set here, rather than Text, for the apartwarehouse.tags
            // column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "Tags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apartwarehouse.tags"
            }
           );

            // All sixteen custom fields read the same apartwarehouse.customfields column and
            // differ only in FieldKey and TKey. The FieldKeys are lower case while the TKeys keep
            // mixed case, and none of the fields is filterable or sortable.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom1", FieldKey = "partwarehousecustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom2", FieldKey = "partwarehousecustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom3", FieldKey = "partwarehousecustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom4", FieldKey = "partwarehousecustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom5", FieldKey = "partwarehousecustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom6", FieldKey = "partwarehousecustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom7", FieldKey = "partwarehousecustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom8", FieldKey = "partwarehousecustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom9", FieldKey = "partwarehousecustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom10", FieldKey = "partwarehousecustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom11", FieldKey = "partwarehousecustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom12", FieldKey = "partwarehousecustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom13", FieldKey = "partwarehousecustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom14", FieldKey = "partwarehousecustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom15", FieldKey = "partwarehousecustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
            // This is the last of the sixteen custom slots and the last definition. No meta fields
            // are added for this list.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartWarehouseCustom16", FieldKey = "partwarehousecustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apartwarehouse.customfields" });
        }//cnstr

    }//eoc

}//eons
