/*
 * Builds a data list of work order item statuses read from the single aworkorderstatus table, so
 * it has one row per status. Access comes from the status type's full-record read and change
 * roles. The default view shows name, notes and active, sorted by name.
 */
using System.Collections.Generic;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;

namespace AyaNova.DataList
{


    internal class WorkOrderItemStatusDataList : DataListProcessingBase
    {

        public WorkOrderItemStatusDataList(long translationId)
        {
            DefaultListAType = AyaType.WorkOrderItemStatus;
            SQLFrom = "from aworkorderitemstatus";
            BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = brs.ReadFullRecord | brs.Change;
            DefaultColumns = new List<string>() { "WorkOrderItemStatusName", "WorkOrderItemStatusNotes", "Active" };
            DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderItemStatusName", "+" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // The name field carries the row id and the status colour, so each row is keyed by the
            // status record and shows in that status's colour.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemStatusName", FieldKey = "WorkOrderItemStatusName", AType = AyaType.WorkOrderItemStatus, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitemstatus.id", SqlValueColumnName = "aworkorderitemstatus.name", SqlColorColumnName = "aworkorderitemstatus.color", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemStatusNotes", FieldKey = "WorkOrderItemStatusNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemstatus.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "Active", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aworkorderitemstatus.active" });
        }
    }

}
