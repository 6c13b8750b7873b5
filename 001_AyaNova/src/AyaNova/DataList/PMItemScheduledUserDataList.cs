/*
 * Builds the data-list definition for PM items' scheduled-user records: one SQL FROM clause, a
 * catalogue of selectable columns, default columns and sort, and the roles allowed to view it. The
 * constructor fills the inherited settings, and DataListInternalCriteria adds server-side filters
 * to each query. Those filters name the meta fields declared in the constructor by their FieldKey
 * strings, so the two must stay in step. Every result row is narrowed to records that have a
 * scheduled user, optionally limited to one user id passed in as client criteria.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// Takes its query and column metadata from DataListProcessingBase and, through
    /// IDataListInternalCriteria, supplies filters the client cannot remove.
    /// </summary>
    internal class PMItemScheduledUserDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Sets every inherited property the list needs in one place, so a new instance is ready to
        /// query once built. It reads no instance state beyond what it assigns here.
        /// </summary>
        public PMItemScheduledUserDataList(long translationId)
        {
            // The PM type is also the key for the role lookup two lines down, so changing it
            // changes who can open the list.
            DefaultListAType = AyaType.PM;
            // Every join is a LEFT JOIN, so a PM with no items, or an item with no scheduled
            // users, still yields a row whose scheduled-user columns are null. Those rows are
            // removed by the filter added in DataListInternalCriteria. Every SqlIdColumnName,
            // SqlValueColumnName and SqlColorColumnName below must name a table reachable through
            // this clause. The text also ends in a space, which keeps the clause apart from
            // whatever SQL follows it.
            SQLFrom = "from apm left join acustomer on (apm.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (apm.projectid = aproject.id) left join acontract on (apm.contractid = acontract.id)left join apmitem on apm.id=apmitem.pmid left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) left join apmitemscheduleduser on apmitem.id=apmitemscheduleduser.pmitemid left join auser on (apmitemscheduleduser.userid=auser.id) left join aservicerate on (apmitemscheduleduser.servicerateid=aservicerate.id) ";
            // Fetches the role set defined for PM, so this list shares PM's permissions rather
            // than having a set of its own.
            var r = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the full-record read roles and the change roles with a bitwise OR, so a
            // user holding either one qualifies.
            AllowedRoles = r.ReadFullRecord | r.Change;
            // The entries are FieldKey values, not TKey values: for example WorkOrderItemSequence
            // is the FieldKey of the field whose TKey is Sequence. Each entry must match a
            // FieldKey defined below.
            DefaultColumns = new List<string> { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemScheduledUserUserID", "WorkOrderItemScheduledUserStartDate", "WorkOrderItemScheduledUserStopDate", "WorkOrderItemScheduledUserServiceRateID", "WorkOrderItemScheduledUserEstimatedQuantity" };
            // Keys are FieldKey values mapped to a '-' or '+' direction marker. They run PM
            // serial, then item sequence, then scheduled start date, then user.
            DefaultSortBy = new Dictionary<string, string> { { "PMSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemScheduledUserStartDate", "-" }, { "WorkOrderItemScheduledUserUserID", "+" } };


            // The list is rebuilt for each instance. Entries differ in whether they carry an AType
            // and SqlIdColumnName (linkable to a record), a TKey (a caption), or IsMeta (internal,
            // with no caption).
            FieldDefinitions = new List<DataListFieldDefinition>();
            // Marked as the row id field, so a row's identity is the scheduled-user record id,
            // while the column it displays is the start date.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemScheduledUserStartDate", FieldKey = "WorkOrderItemScheduledUserStartDate", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "apmitemscheduleduser.id", SqlValueColumnName = "apmitemscheduleduser.startdate", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemScheduledUserStopDate", FieldKey = "WorkOrderItemScheduledUserStopDate", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "apmitemscheduleduser.id", SqlValueColumnName = "apmitemscheduleduser.stopdate" });
            // Shows the user's name from auser but keeps apmitemscheduleduser.userid as its id, so
            // the cell refers to a User record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemScheduledUserUserID", FieldKey = "WorkOrderItemScheduledUserUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "apmitemscheduleduser.userid", SqlValueColumnName = "auser.name" });
            // Shows the service rate name, with the rate id taken from the scheduled-user row
            // rather than from aservicerate. For an unset rate the left join leaves the name null.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemScheduledUserServiceRateID", FieldKey = "WorkOrderItemScheduledUserServiceRateID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.ServiceRate, SqlIdColumnName = "apmitemscheduleduser.servicerateid", SqlValueColumnName = "aservicerate.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemScheduledUserEstimatedQuantity", FieldKey = "WorkOrderItemScheduledUserEstimatedQuantity", AType = AyaType.WorkOrderItemScheduledUser, UiFieldDataType = UiFieldDataType.Numeric, SqlIdColumnName = "apmitemscheduleduser.id", SqlValueColumnName = "apmitemscheduleduser.estimatedquantity" });
            // A hidden meta column that holds the scheduled-user id. DataListInternalCriteria
            // filters on this exact FieldKey to drop rows with no scheduled user, so renaming it
            // silently removes that filter.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metapmitemscheduserid", UiFieldDataType = UiFieldDataType.Numeric2, SqlIdColumnName = "apmitemscheduleduser.id", SqlValueColumnName = "apmitemscheduleduser.id", IsMeta = true });
            // A hidden meta column holding the scheduled user's id, as opposed to the displayed
            // name in the WorkOrderItemScheduledUserUserID field. DataListInternalCriteria matches
            // a client-supplied user id against this FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metauser", UiFieldDataType = UiFieldDataType.Numeric2, SqlIdColumnName = "apmitemscheduleduser.userid", SqlValueColumnName = "apmitemscheduleduser.userid", IsMeta = true });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.notes" });
            // The TKey here is Sequence while the FieldKey is WorkOrderItemSequence. The defaults
            // above refer to the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.sequence" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apmitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.AyaObjectList, SqlValueColumnName = "apmitem.tags" });
            // Besides the status name, it reads the status colour through SqlColorColumnName from
            // the same joined row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "apmitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            // Two fields are added on this one line: item priority, with its colour column, and
            // then the item request date.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "apmitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" }); FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apmitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apmitem.warrantyservice" });
            // This and the fifteen item custom fields after it all read the same
            // apmitem.customfields column and differ only in TKey and FieldKey. Filtering and
            // sorting are turned off for all of them, and TKeySection groups their captions under
            // WorkOrderItem.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            // Exposes the PM item id as a hidden meta column, beside the two scheduled-user meta
            // columns above.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.Numeric2, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.id", IsMeta = true });
            // Displays apm.serial, but the id column is apm.id, so the cell refers to the PM
            // record and not to the serial number.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMSerialNumber", FieldKey = "PMSerialNumber", AType = AyaType.PM, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.stopgeneratingdate" });
            // The caption key is the generic Active, while the FieldKey pmactive keeps it distinct
            // from other active flags.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.active" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.nextservicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.generatedate" });
            // Customer, head office, project and contract fields read their names from the
            // left-joined tables, so a PM without one of these links shows a null value there.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The field key carries a workorder prefix but reads aheadoffice, joined through the
            // PM's customer. Many PM header fields below reuse WorkOrder caption keys and
            // workorder-prefixed field keys in the same way.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.AyaObjectList, SqlValueColumnName = "apm.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customercontactname" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.onsite" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcode" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.address" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.country" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.addresspostal" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Numeric, SqlValueColumnName = "apm.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Numeric, SqlValueColumnName = "apm.longitude" });
            // These sixteen header custom fields all read apm.customfields, with filtering and
            // sorting turned off. Unlike the item custom fields they set no TKeySection.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

        }

        /// <summary>
        /// Returns filters that are applied on top of whatever the client asks for. The first
        /// filter is always present, and a user filter is added only when the criteria text parses
        /// as an id followed by the User type value. Neither currentUserId nor userRoles affects
        /// the result.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // The list starts empty and is returned on every path, including the early exits, so
            // the scheduled-user filter added below is never skipped.
            var crit = new List<DataListFilterOption>();

            //NOTE: null check == "*NULL*"

            //clientCriteria format:  string with value, then comma, then AType of value passed to limit result set based on that criteria
            //in this instance only AType User is supported so it's read from the client as
            //user id, user aType
            string[] crArray = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();

            //always limit to rows that have a scheduled user
            crit.Add(new DataListFilterOption { Column = "metapmitemscheduserid", Items = { new DataListColumnFilter { value = "*NULL*", op = "!=" } } });

            // A null or empty clientCriteria becomes "", which splits to a single empty element,
            // so the length is 1 and only the scheduled-user filter applies. Parts after the
            // second are ignored.
            if (crArray.Length > 1)
            {
                // If parsing fails, intRValue is never used, because the method returns straight
                // away.
                int intRValue = 0;
                //second value needs to be read as AType enum, if not present in clientCriteria do nothing
                if (!int.TryParse(crArray[1], out intRValue)) return crit;//no limits applied
                // Casting an int to the enum does not check that it is a defined member, so any
                // integer gets through here and is then compared with User.
                var acRef = (AyaType)intRValue;
                //limited to only User as criteria, nothing else is defined
                if (acRef != AyaType.User) return crit;//no limits applied
                //verify that the first part of the criteria is actually a long id
                long lValue = 0;
                // Example: for "17,N", where N is the integer value of AyaType.User, the pieces
                // are "17" and "N". N casts to User, and 17 parses here. A non-numeric first piece
                // such as "abc" returns with only the scheduled-user filter.
                if (!long.TryParse(crArray[0], out lValue)) return crit;//no limits applied
                // An id of 0 means no user filter. Negative ids are not caught by this check and
                // go on to the filter. The filter value is the trimmed text crArray[0], not
                // lValue, so text such as "017" is passed as written.
                if (lValue == 0) return crit;//no criteria added

                //all good, add the ID to the criteria
                if (acRef == AyaType.User)
                    crit.Add(new DataListFilterOption { Column = "metauser", Items = { new DataListColumnFilter { value = crArray[0], op = "=" } } });
            }
            // The list holds one filter, or two when the user criteria were valid.
            return crit;
        }
    }
}
