/*
 * Builds a data list with one row per user scheduled on a work order item, along with columns from
 * that item, its work order, the customer, head office, project, contract, statuses, priority,
 * user and service rate. The constructor sets the FROM clause, the access roles, the default
 * columns and sort, and the field definitions. Each field definition maps a field key to its SQL
 * id, value and colour columns. DataListInternalCriteria adds server-side filters. It always
 * filters on the scheduled-user id not being *NULL*, and it can add a second filter on the user
 * when the client criteria have the form "id,type". Every name in DefaultColumns and
 * DefaultSortBy, and both filter column names, must match a FieldKey defined in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;

namespace AyaNova.DataList
{


    /// <summary>
    /// Implementing IDataListInternalCriteria lets list processing ask this class for extra filters
    /// that the client can't remove, on top of whatever the user picks.
    /// </summary>
    internal class WorkOrderItemScheduledUserDataList : DataListProcessingBase, IDataListInternalCriteria
    {

        public WorkOrderItemScheduledUserDataList(long translationId)
        {
            // This must be set before the role lookup below, which reads it. Access to this list
            // therefore follows work order permissions, not the scheduled-user type.
            DefaultListAType = AyaType.WorkOrder;
            // Every join is a left join rooted at viewworkorder, so the row count follows the
            // deepest table. Example: a work order with item A (3 scheduled users) and item B
            // (none) yields 4 rows: 3 with user data and 1 for B with null scheduled-user columns.
            // A work order with no items still yields one row with all item columns null.
            SQLFrom = @"from viewworkorder 
left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id)
left join acustomer on (viewworkorder.customerid=acustomer.id)
left join aheadoffice on (acustomer.headofficeid=aheadoffice.id)
left join aproject on (viewworkorder.projectid=aproject.id)
left join acontract on (viewworkorder.contractid=acontract.id)

left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid
left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id)
left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id)

left join aworkorderitemscheduleduser on aworkorderitem.id=aworkorderitemscheduleduser.workorderitemid
left join auser on (aworkorderitemscheduleduser.userid=auser.id)
left join aservicerate on (aworkorderitemscheduleduser.servicerateid=aservicerate.id) 
";

            BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
            // The two role masks are OR-ed together, so holding either the full-record read roles
            // or the change roles of the work order type is enough.
            AllowedRoles = brs.ReadFullRecord | brs.Change;
            // These entries are FieldKey values, not TKey values. Each must exist in
            // FieldDefinitions below, or the column can't be resolved.
            DefaultColumns = new List<string>() { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "WorkOrderServiceDate", "WorkOrderItemScheduledUserUserID", "WorkOrderItemScheduledUserStartDate", "WorkOrderItemScheduledUserStopDate", "WorkOrderItemScheduledUserServiceRateID", "WorkOrderItemScheduledUserEstimatedQuantity" };
            // Each key is a FieldKey, and "+" or "-" sets that field's direction. Serial and start
            // date run one way, while sequence and user run the other.
            DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemScheduledUserStartDate", "-" }, { "WorkOrderItemScheduledUserUserID", "+" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            
            // IsRowId makes the scheduled-user id the row identity. That id sits on the start date
            // field, so rows are keyed by the scheduled-user record rather than by the work order
            // or item.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemScheduledUserStartDate", FieldKey = "WorkOrderItemScheduledUserStartDate", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aworkorderitemscheduleduser.id", SqlValueColumnName = "aworkorderitemscheduleduser.startdate", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemScheduledUserStopDate", FieldKey = "WorkOrderItemScheduledUserStopDate", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aworkorderitemscheduleduser.id", SqlValueColumnName = "aworkorderitemscheduleduser.stopdate" });
            // The value shown is the user's name from auser, but the id column is the foreign key
            // on the scheduled-user row. With AType User, that id refers to the user record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemScheduledUserUserID", FieldKey = "WorkOrderItemScheduledUserUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aworkorderitemscheduleduser.userid", SqlValueColumnName = "auser.name" });
            // Same pattern as the user field: the name comes from the joined aservicerate, and the
            // id is the foreign key held on the scheduled-user row.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemScheduledUserServiceRateID", FieldKey = "WorkOrderItemScheduledUserServiceRateID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.ServiceRate, SqlIdColumnName = "aworkorderitemscheduleduser.servicerateid", SqlValueColumnName = "aservicerate.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemScheduledUserEstimatedQuantity", FieldKey = "WorkOrderItemScheduledUserEstimatedQuantity", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aworkorderitemscheduleduser.id", SqlValueColumnName = "aworkorderitemscheduleduser.estimatedquantity" });
            // This meta field has no TKey and exists only as a filter target for
            // DataListInternalCriteria, which refers to it by the FieldKey
            // "metawoitemscheduserid". Renaming it here breaks that filter.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitemscheduserid", UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitemscheduleduser.id", SqlValueColumnName = "aworkorderitemscheduleduser.id", IsMeta = true });
            // This meta field is the target of the per-user filter in DataListInternalCriteria,
            // which looks it up by FieldKey "metauser". Its value is the raw user id, so the
            // filter compares ids, not names.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metauser", UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitemscheduleduser.userid", SqlValueColumnName = "aworkorderitemscheduleduser.userid", IsMeta = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
            // The TKey "Sequence" differs from the FieldKey. DefaultColumns and DefaultSortBy use
            // the FieldKey "WorkOrderItemSequence".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
            // Fields with no SqlIdColumnName carry a plain value only, with no linked record id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitem.tags" });
            // SqlColorColumnName supplies the status colour next to its name. The id is the item's
            // own status id, not the work order status.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aworkorderitem.warrantyservice" });

            // All 16 item custom fields read the same customfields column, and only the FieldKey
            // suffix tells them apart. They are neither filterable nor sortable, and TKeySection
            // "WorkOrderItem" groups their labels apart from the work order custom fields further
            // down.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });

            //WORKORDER
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
            // Customer id and name both come from the joined acustomer. A work order with no
            // customer gives nulls here.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Customer", FieldKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The head office is reached through the customer's headofficeid, not through the work
            // order, so it is null whenever the customer is missing or has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // The status shown is the one named by the view's laststatusid, with its colour taken
            // from aworkorderstatus.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });
            // Project and contract come from their own left joins on the work order's projectid
            // and contractid, so either can be null independently.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Project", FieldKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });
            // Service date is a work order value, so every item and scheduled-user row of one work
            // order shows the same date.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "viewworkorder.onsite" });

            // These five fields read the view's post* columns. The delivery address fields below
            // read the matching columns without the prefix, under FieldKeys of the form
            // workorder*.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" });

            //Delivery address:
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" });
            // Delivery address parts come from the view's unprefixed address columns.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" });

            // Latitude and longitude are typed Decimal, so they take numeric filters rather than
            // text ones.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
            // These two value columns have no table prefix, so SQL resolves them against whichever
            // table in SQLFrom has a column of that name. UiFieldDataType.Elapsed marks them as
            // durations.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.Elapsed, SqlValueColumnName = "expwoage" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.Elapsed, SqlValueColumnName = "durationtocompleted" });
            // Work order custom fields mirror the item ones above. All 16 read
            // viewworkorder.customfields, are neither filterable nor sortable, and are grouped
            // under TKeySection "WorkOrder".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
        }

        /// <summary>
        /// Returns the filters to enforce for this list. The base filter is always first, and at
        /// most one user filter is added, so the list has one or two entries. On any malformed
        /// criteria the method quietly returns only the base filter rather than failing.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            List<DataListFilterOption> result = new List<DataListFilterOption>();
            // Requiring a non-*NULL* scheduled-user id targets the rows the left joins produce for
            // items or work orders with no scheduled user. This filter is built before any
            // parsing, so every return path includes it.
            DataListFilterOption FilterColumnDefinition = new DataListFilterOption() { Column = "metawoitemscheduserid" };
            FilterColumnDefinition.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });
            result.Add(FilterColumnDefinition);

            //client criteria may select one specific user
            var temp = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // The criteria must have at least two comma-separated parts. Null becomes "", which
            // splits into a single empty part, and "42" alone also gives one part; both keep only
            // the base filter. Any parts beyond the second are ignored.
            if (temp.Length > 1)
            {
                int type;
                // The second part is the type number. Text such as "42,abc" fails here and returns
                // only the base filter.
                if (!int.TryParse(temp[1], out type)) return result;//invalid, ignore

                // The cast accepts any int, including values with no named AyaType, so the next
                // check is what actually limits the input.
                AyaType t = (AyaType)type;

                // Only the User type is accepted. Criteria naming any other type get only the base
                // filter.
                if (t != AyaType.User) return result; //invalid, ignore

                long id = 0;
                // The first part must parse as a long. Both the type check and this parse must
                // pass before a user filter is added.
                if (!long.TryParse(temp[0], out id)) return result;//invalid, ignore

                // This condition always holds here, because every other type has already returned
                // above.
                if (t == AyaType.User)
                {
                    DataListFilterOption FilterColumnDefinitionITeam = new DataListFilterOption() { Column = "metauser" };
                    // Id 0 asks for rows whose user id is *NULL*, meaning scheduled entries with
                    // no user assigned, instead of matching a user with id 0.
                    if (id == 0)
                    {
                        FilterColumnDefinitionITeam.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "=" });
                        result.Add(FilterColumnDefinitionITeam);
                    }
                    else
                    {
                        // The trimmed first part is passed on as text rather than the parsed id.
                        // For example, " 42 ,<User type number>" filters metauser = "42", while
                        // "042" passes the parse and is sent as "042".
                        FilterColumnDefinitionITeam.Items.Add(new DataListColumnFilter() { value = temp[0], op = "=" });
                        result.Add(FilterColumnDefinitionITeam);
                    }
                }
            }
            // Reached when the criteria have fewer than two parts or a user filter was added. The
            // result holds the base filter and, at most, one metauser filter.
            return result;
        }
    }

}
