/*
 * Lists work order item priorities straight from aworkorderitempriority with no joins: a name
 * field carrying the row id and color, plus an Active flag, sorted by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    internal class WorkOrderItemPriorityDataList : DataListProcessingBase
    {

        public WorkOrderItemPriorityDataList(long translationId)
        {
            DefaultListAType = AyaType.WorkOrderItemPriority;
            SQLFrom = "from aworkorderitempriority";

            // The role set is looked up from DefaultListAType, so that assignment must come first.
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).ReadFullRecord | BizRoles.GetRoleSet(DefaultListAType).Change;

            DefaultColumns = new List<string>() { "WorkOrderItemPriorityName", "Active"};

            DefaultSortBy = new Dictionary<string, string>();
            DefaultSortBy.Add("WorkOrderItemPriorityName", "+");

            //FIELDS
            FieldDefinitions = new List<DataListFieldDefinition>();


            // As the row id field, it supplies each priority's id along with its name and color.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityName", FieldKey = "WorkOrderItemPriorityName", AType = AyaType.WorkOrderItemPriority, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "aworkorderitempriority.id", SqlValueColumnName = "aworkorderitempriority.name", SqlColorColumnName = "aworkorderitempriority.color", IsRowId = true });

            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Active", FieldKey = "Active", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitempriority.active" });

        }//eoc

    }//eoc
}//eons
