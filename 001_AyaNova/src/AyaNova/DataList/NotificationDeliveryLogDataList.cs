/*
 * Describes the notification delivery log list: each log row is joined to the subscription that
 * produced it and to that subscription's user. The columns show when each delivery was processed,
 * the event and object type taken from the subscription, whether it failed, and the error text.
 * Access is governed by the roles of the OpsNotificationSettings type, not by a type of its own.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class NotificationDeliveryLogDataList : DataListProcessingBase
    {
        public NotificationDeliveryLogDataList(long translationId)
        {
            // The list's role set is looked up from OpsNotificationSettings, so changing the roles
            // for that type also changes who can see this log.
            DefaultListAType = AyaNova.Biz.AyaType.OpsNotificationSettings;
            // Both joins are LEFT JOINs. A log row whose subscription or user no longer matches
            // still appears, with null event type, object type and user.
            SQLFrom = @"from anotifydeliverylog
                        left join anotifysubscription on anotifysubscription.id = anotifydeliverylog.notifysubscriptionid
                        left join auser on anotifysubscription.userid=auser.id";
            AyaNova.Biz.BizRoleSet Roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType); 
            AllowedRoles = Roles.ReadFullRecord | Roles.Change;
            DefaultColumns = new System.Collections.Generic.List<string>(new string[] { "Processed", "NotifyEventType", "AyaType", "User", "Failed", "Errors" });
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>(new KeyValuePair<string, string>[]{
                new KeyValuePair<string, string>("Processed","-")});
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Processed", FieldKey = "Processed", UiFieldDataType = Biz.UiFieldDataType.Date, SqlValueColumnName = "anotifydeliverylog.processed" });
            // The event type and object type are read from the subscription, not from the log row.
            // Each is shown as an enum whose type name is the full .NET name passed through
            // TrimTypeName.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "NotifyEventType", FieldKey = "NotifyEventType", UiFieldDataType = Biz.UiFieldDataType.Enum, EnumType = AyaNova.Util.StringUtil.TrimTypeName(typeof(AyaNova.Biz.NotifyEventType).ToString()), SqlValueColumnName = "anotifysubscription.eventtype" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AyaType", FieldKey = "AyaType", UiFieldDataType = Biz.UiFieldDataType.Enum, EnumType = AyaNova.Util.StringUtil.TrimTypeName(typeof(AyaNova.Biz.AyaType).ToString()), SqlValueColumnName = "anotifysubscription.ayatype" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Failed", FieldKey = "Failed", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "anotifydeliverylog.fail" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Errors", FieldKey = "Errors", UiFieldDataType = Biz.UiFieldDataType.Text, SqlValueColumnName = "anotifydeliverylog.error" });
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "User", TKey = "User", UiFieldDataType = Biz.UiFieldDataType.Text, AType = Biz.AyaType.User, SqlIdColumnName = "auser.id", SqlValueColumnName = "auser.name" });
        }
    }
}
