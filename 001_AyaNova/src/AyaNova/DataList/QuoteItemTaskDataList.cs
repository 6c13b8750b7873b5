/*
 * Builds the list of quote item tasks, one row per task. The constructor sets, on members
 * inherited from DataListProcessingBase, a SQL from clause that joins each quote to its items and
 * their tasks plus lookup tables. It also sets the roles allowed, the default columns and sort,
 * and one field definition per selectable column, each mapping a field key to SQL id, value and
 * color columns. DataListInternalCriteria then adds a fixed filter on the task id, which drops the
 * rows the left joins create for quotes or items that have no task.
 */
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.DataList;
/// <summary>
/// Implementing IDataListInternalCriteria lets the list add its own filter beside whatever the
/// client sends; here that filter comes from DataListInternalCriteria below.
/// </summary>
internal class QuoteItemTaskDataList : DataListProcessingBase, IDataListInternalCriteria
{
    /// <summary>
    /// Only configures inherited members; nothing is queried here, and the field definitions list
    /// is rebuilt from scratch for each instance.
    /// </summary>
    public QuoteItemTaskDataList(long translationId)
    {
        // Must be set before AllowedRoles, because the role lookup on the next statement reads
        // DefaultListAType.
        DefaultListAType = AyaType.Quote;
        // Every join is a left join, so a quote with item A holding three tasks and item B holding
        // none yields four rows, B's with null task columns. The user table is joined twice: as
        // aprepuser for the preparer and as plain auser for the task's completing user. The field
        // definitions below name these aliases, so renaming a table or alias here means changing
        // them too.
        SQLFrom = @"from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) left join aquoteitemtask on aquoteitem.id=aquoteitemtask.quoteitemid left join auser on (aquoteitemtask.completedbyuserid=auser.id) ";
        // The allowed set is the bitwise union of the Quote role set's ReadFullRecord and Change
        // roles.
        AllowedRoles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType).ReadFullRecord | AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType).Change;

        // Each entry must equal the FieldKey of a definition below, not its TKey; for example
        // "WorkOrderItemTaskSequence" is the task sequence field, whose TKey is just "Sequence".
        DefaultColumns = new List<string>() { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "QuoteQuoteRequestDate", "WorkOrderItemTaskTaskID", "WorkOrderItemTaskUser", "WorkOrderItemTaskWorkOrderItemTaskCompletionType", "WorkOrderItemTaskCompletedDate", "WorkOrderItemTaskSequence" };
        // Keys are field keys, as in the default columns. The quote serial is marked "-" and both
        // sequences "+", so one item's tasks follow that item's sequence and then their own.
        DefaultSortBy = new Dictionary<string, string>() { { "QuoteSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemTaskSequence", "+" } };

        FieldDefinitions = new List<DataListFieldDefinition>();
        // IsRowId marks the task id as the row's identity, which fits the one-row-per-task shape
        // the internal criteria enforce. The text shown is aquoteitemtask.task, while the id
        // column carries the record id for the WorkOrderItemTask type.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTaskTaskID", FieldKey = "WorkOrderItemTaskTaskID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemTask, SqlIdColumnName = "aquoteitemtask.id", SqlValueColumnName = "aquoteitemtask.task", IsRowId = true });
        // TKey "Sequence" also appears on the item sequence field further down. Only the FieldKey
        // tells the two columns apart, so field keys must stay unique while translation keys may
        // repeat.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemTaskSequence", AType = AyaType.WorkOrderItemTask, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aquoteitemtask.id", SqlValueColumnName = "aquoteitemtask.sequence" });
        // The enum name passed on is WorkOrderItemTaskCompletionType's full type name trimmed by
        // StringUtil.TrimTypeName. There is no id column, so the raw aquoteitemtask.status value
        // is what gets shown and filtered.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType", FieldKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType", UiFieldDataType = UiFieldDataType.Enum, EnumType = StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()), SqlValueColumnName = "aquoteitemtask.status" });
        // Reads the name through the plain auser alias joined on completedbyuserid, not aprepuser.
        // A task with no completing user gets a null name from the left join.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTaskUser", FieldKey = "WorkOrderItemTaskUser", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aquoteitemtask.completedbyuserid", SqlValueColumnName = "auser.name" });
        // Uses the task id as its id column, so the date links to the same WorkOrderItemTask
        // record as the task text.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTaskCompletedDate", FieldKey = "WorkOrderItemTaskCompletedDate", AType = AyaType.WorkOrderItemTask, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aquoteitemtask.id", SqlValueColumnName = "aquoteitemtask.completeddate" });
        // DataListInternalCriteria filters on this FieldKey, so renaming "metaquoteitemtaskid"
        // here without changing it there breaks that filter. IsMeta and InternalId mark it as the
        // raw task id.
        FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaquoteitemtaskid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aquoteitemtask.id", SqlValueColumnName = "aquoteitemtask.id", IsMeta = true });

        // The item "summary" shown is the aquoteitem.notes column.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.notes" });
        // Shares TKey "Sequence" with the task sequence field; its FieldKey
        // "WorkOrderItemSequence" is the one the default sort names.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.sequence" });
        // No AType or id column, so this is plain text with nothing to link to; the same holds for
        // the tags, date and boolean fields that follow.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquoteitem.technotes" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aquoteitem.tags" });
        // Name and color come from aworkorderitemstatus through the left join, so an item with no
        // status id gets null for both while the row stays.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aquoteitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
        // Same shape as the status field, using the aworkorderitempriority join for name and
        // color.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aquoteitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquoteitem.requestdate" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquoteitem.warrantyservice" });

        // All sixteen item custom fields read the same aquoteitem.customfields column; only the
        // numbered lowercase FieldKey tells them apart. None can be filtered or sorted.
        // TKeySection "WorkOrderItem" separates them from the quote-level custom fields further
        // down, which set no section.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
        // Item id as a meta column, the item-level counterpart of metaquoteitemtaskid. Nothing in
        // the shown criteria filters on it.
        FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaquoteitemid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.id", IsMeta = true });


        // The serial is an integer value whose id column aquote.id ties it to the Quote record; it
        // is also the first default sort key.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteSerialNumber", FieldKey = "QuoteSerialNumber", AType = AyaType.Quote, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aquote.id", SqlValueColumnName = "aquote.serial" });
        // FieldKey and TKey are both "Customer", which is how the default column list names it.
        FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
        // Head office is reached through the customer's headofficeid, so it is null when the quote
        // has no customer or the customer has no head office.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
        // Uses the aprepuser alias, not auser. Pointing this at auser would show the task's
        // completing user instead of the quote's preparer.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuotePreparedByID", FieldKey = "QuotePreparedByID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aquote.preparedbyid", SqlValueColumnName = "aprepuser.name" });
        // The status shown is the one named by aquote.laststatusid, with its color taken from the
        // aquotestatus join.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteStatusType", FieldKey = "QuoteQuoteStatusType", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.QuoteStatus, SqlIdColumnName = "aquote.laststatusid", SqlColorColumnName = "aquotestatus.color", SqlValueColumnName = "aquotestatus.name" });
        // Keys prefixed "workorder" here still read aquote columns; the SqlValueColumnName is what
        // decides the data.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.notes" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aquote.tags" });
        FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.internalreferencenumber" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customerreferencenumber" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customercontactname" });
        // The default columns show this quote request date, not the per-item request date defined
        // earlier.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteRequestDate", FieldKey = "QuoteQuoteRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.requested" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteValidUntilDate", FieldKey = "QuoteValidUntilDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.validuntil" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateSubmitted", FieldKey = "QuoteDateSubmitted", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.submitted" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateApproved", FieldKey = "QuoteDateApproved", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.approved" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteIntroduction", FieldKey = "QuoteIntroduction", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.introduction" });
        // A boolean from aquote.onsite, with no id or lookup behind it.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquote.onsite" });

        // Two address groups follow, both stored on aquote: the postal address columns prefixed
        // "post", then the physical address columns.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postaddress" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcity" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postregion" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcountry" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcode" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.address" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.city" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.region" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.country" });
        // The physical postal code column is addresspostal, separate from the postcode column used
        // by the postal address group.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.addresspostal" });
        // Latitude and longitude are the only decimal fields in this list.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.latitude" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.longitude" });

        // The sixteen quote-level custom fields all read aquote.customfields and, like the item
        // ones, cannot be filtered or sorted. Their FieldKeys "workordercustomN" differ from the
        // item fields' "workorderitemcustomN", which keeps every key unique.
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
        FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });


    }
    /// <summary>
    /// Returns one filter option, built fresh on each call, no matter what user, roles or client
    /// criteria are passed. It is what turns the left-join result into a list of tasks only.
    /// </summary>
    public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AyaNova.Biz.AuthorizationRoles userRoles, string clientCriteria)
    {
        var retval = new List<DataListFilterOption>();
        // Column holds a FieldKey, so it must match the meta field defined in the constructor.
        var x = new DataListFilterOption
        {
            Column = "metaquoteitemtaskid"
        };
        // The "*NULL*" token with operator "!=" keeps only rows whose task id is present. In the
        // four-row example from the from clause, it drops item B's task-less row and leaves the
        // three task rows.
        x.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
        // The option is added to a new list each time, so callers never share or change a stored
        // filter.
        retval.Add(x);
        return retval;
    }
}
