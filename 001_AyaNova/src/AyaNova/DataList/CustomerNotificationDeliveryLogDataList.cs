/*
 * Defines the list of customer notification delivery log rows, each joined to the subscription
 * that produced it. Each row shows when it was processed, the event type, the subscription's
 * customer tags, whether delivery failed and the error text. This class does not implement
 * IDataListInternalCriteria, so it supplies no parent filter of its own.
 */
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Util;

namespace AyaNova.DataList
{
    //CustomerNotificationDeliveryLog

    internal class CustomerNotificationDeliveryLogDataList : DataListProcessingBase
    {
        public CustomerNotificationDeliveryLogDataList(long translationId)
        {
            // Role flags come from the OpsNotificationSettings role set, so access follows that
            // type rather than a customer type.
            DefaultListAType = AyaType.OpsNotificationSettings;
            // The LEFT JOIN keeps log rows whose subscription row is missing; their subscription
            // fields are null.
            SQLFrom = @"from acustomernotifydeliverylog left join acustomernotifysubscription on acustomernotifysubscription.id = acustomernotifydeliverylog.customernotifysubscriptionid";
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;
            // These entries are the PascalCase field keys defined below, matched exactly, with
            // Processed also used for the sort.
            DefaultColumns = new List<string> { "CustomerNotifySubscription", "Processed", "NotifyEventType", "CustomerTags", "Failed", "Errors" };
            DefaultSortBy = new Dictionary<string, string> { { "Processed", "-" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // Both the id and value columns are the subscription id, so the shown link text is the
            // id number itself. IsRowId is false, and no field in this list sets it.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerNotifySubscription",
                FieldKey = "CustomerNotifySubscription",
                AType = AyaType.CustomerNotifySubscription,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "acustomernotifysubscription.id",
                SqlValueColumnName = "acustomernotifysubscription.id",
                IsRowId = false
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Processed",
                FieldKey = "Processed",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "acustomernotifydeliverylog.processed"
            });
            // The enum name is the NotifyEventType type name passed through
            // StringUtil.TrimTypeName, so it follows that type's name.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "NotifyEventType",
                FieldKey = "NotifyEventType",
                UiFieldDataType = UiFieldDataType.Enum,
                EnumType = StringUtil.TrimTypeName(typeof(NotifyEventType).ToString()),
                SqlValueColumnName = "acustomernotifysubscription.eventtype"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerTags",
                FieldKey = "CustomerTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "acustomernotifysubscription.customertags"
            });
            // Reads the log's fail column under the field key Failed, typed Boolean.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Failed",
                FieldKey = "Failed",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "acustomernotifydeliverylog.fail"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Errors",
                FieldKey = "Errors",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomernotifydeliverylog.error"
            });

        }//eoc

    }
}
