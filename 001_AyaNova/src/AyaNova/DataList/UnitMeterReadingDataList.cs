/*
 * Builds a list of unit meter readings. The constructor sets the SQL join, the roles allowed to
 * use the list, the default columns and sort, and the field definitions that map each list key to
 * SQL id and value columns. The left joins link each reading to its unit and, through the work
 * order item unit and work order item, to its work order. DataListInternalCriteria then turns the
 * caller's criteria string into a filter on the hidden metaunit field, so the rows come from one
 * unit.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;
namespace AyaNova.DataList
{

    internal class UnitMeterReadingDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public UnitMeterReadingDataList(long translationId)
        {

            DefaultListAType = AyaType.UnitMeterReading;
            // Because every join is a left join, readings with no unit or no work order link still
            // appear, and the linked columns come back null for them.
            SQLFrom = @"from aunitmeterreading left join aunit on (aunitmeterreading.unitid = aunit.id) left join aworkorderitemunit on (aunitmeterreading.workorderitemunitid = aworkorderitemunit.id) left join aworkorderitem on (aworkorderitemunit.workorderitemid = aworkorderitem.id) left join aworkorder on (aworkorderitem.workorderid = aworkorder.id)";

            //ACCESS
            //Are you you allowed to read the base object type to use this list at all?
            BizRoleSet objectPerms = BizRoles.GetRoleSet(DefaultListAType);
            // A user with either full-record read or change rights on UnitMeterReading may use the
            // list.
            AllowedRoles = objectPerms.ReadFullRecord | objectPerms.Change;

            //KEEPING IN MIND THE ALLOWED TO SEE RULES FOR CUSTOMIZATION OF FIELDS
            //Set the default visible columns
            DefaultColumns = new List<string>{
                "UnitMeterReadingMeterDate",
                "UnitMeterReadingMeter",
                "UnitMeterReadingDescription"
            };
            // The meter date column is given a "-" sort direction as the default.
            DefaultSortBy = new Dictionary<string, string> { { "UnitMeterReadingMeterDate", "-" } };
            FieldDefinitions = new List<DataListFieldDefinition>();

            // This column shows the unit's serial, while aunit.id is the id behind that value.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Unit",
                FieldKey = "Unit",
                AType = AyaType.Unit,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aunit.id",
                SqlValueColumnName = "aunit.serial",
                IsRowId = false
            });
            // The description column reads the reading's notes column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitMeterReadingDescription",
                FieldKey = "UnitMeterReadingDescription",
                AType = AyaType.UnitMeterReading,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aunitmeterreading.id",
                SqlValueColumnName = "aunitmeterreading.notes",
                IsRowId = false
            });

            //REQUIRED INC THIS ALWAYS
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitMeterReadingMeter",
                FieldKey = "UnitMeterReadingMeter",
                AType = AyaType.UnitMeterReading,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aunitmeterreading.id",
                SqlValueColumnName = "aunitmeterreading.meter",
                IsRowId = true
            });

            // With no AType or id column set, the meter date column carries a value but no link to
            // a record.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitMeterReadingMeterDate",
                FieldKey = "UnitMeterReadingMeterDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aunitmeterreading.meterdate"
            });
            // Despite the key name, this column shows the work order serial, and its id is the
            // work order item unit id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitMeterReadingWorkOrderItemID",
                FieldKey = "UnitMeterReadingWorkOrderItemID",
                UiFieldDataType = UiFieldDataType.Integer,
                AType = AyaType.WorkOrderItemUnit,
                SqlIdColumnName = "aworkorderitemunit.id",
                SqlValueColumnName = "aworkorder.serial",
                IsRowId = false
            });

            //We only want to list out unit meter readings on a unit basis
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metaunit",
                UiFieldDataType = UiFieldDataType.Id,
                SqlIdColumnName = "aunitmeterreading.unitid",
                SqlValueColumnName = "aunitmeterreading.unitid",
                IsMeta = true
            });

        }//eoc


        //PASS IN COMMA SEPARATED STRING OF VALUES
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // The list always holds exactly one filter.
            var RVal = new List<DataListFilterOption>();
            // Empty or whitespace criteria throw, so the list is never run unfiltered across all
            // units.
            if (string.IsNullOrWhiteSpace(clientCriteria))
                throw new ArgumentNullException("UnitMeterReadingDataList - ClientCriteria is empty, should be Unit ID");

            DataListFilterOption dlfo = new DataListFilterOption();
            dlfo.Column = "metaunit";
            // The whole criteria string becomes a single equality value on metaunit, which reads
            // aunitmeterreading.unitid. For example, "42" limits rows to readings whose unitid is
            // 42.
            dlfo.Items.Add(new DataListColumnFilter { value = clientCriteria, op = "=" });
            RVal.Add(dlfo);
            return RVal;
        }//eof datalist internal criteria

    }//eoc
}//eons
