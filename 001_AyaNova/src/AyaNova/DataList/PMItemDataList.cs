/*
 * Defines a data list that shows preventive-maintenance (PM) records joined to their items, so
 * that each row pairs one PM item with the fields of the PM it belongs to. The constructor sets
 * the properties inherited from DataListProcessingBase: the primary type, the SQL from clause, the
 * roles allowed, the default columns and sort, and the field definitions. Each field definition
 * maps a FieldKey to a value column and, for linked records, an id column.
 * DataListInternalCriteria adds one more filter on the hidden item id column, so that PM rows
 * without a matching item are targeted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Models;
using Newtonsoft.Json.Linq;
using AyaNova.Api.Controllers;
namespace AyaNova.DataList
{
    /// <summary>
    /// Implements IDataListInternalCriteria as well as the processing base, so this list supplies
    /// both its column catalogue and a fixed criterion that is added on every request, whatever the
    /// user picks.
    /// </summary>
    class PMItemDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public PMItemDataList(long translationId) //PM Item data list constructor
        {
            // The list's primary type is PM, not WorkOrderItem, even though rows are keyed by item
            // id; the role lookup on the next lines also uses this type.
            DefaultListAType = AyaType.PM;
            // The join order matters because of the references between them: aheadoffice is
            // reached through acustomer.headofficeid, so it must follow the customer join, and the
            // status and priority joins read apmitem columns, so they must follow the apmitem
            // join. Every join is a left join, so a PM with 3 items gives 3 rows that repeat the
            // same serial, customer and dates, while a PM with no items gives one row whose
            // apmitem columns are all null.
            SQLFrom = @"from apm left join acustomer on (apm.customerid = acustomer.id) 
				left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) 
				left join aproject on (apm.projectid = aproject.id) 
                left join acontract on (apm.contractid = acontract.id)
				left join apmitem on apm.id=apmitem.pmid 
				left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) 
				left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) ";
            // Roles come from the PM role set, so changing the access rules for PMs changes who
            // may open this list too.
            var roles = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the full-read and change role sets with bitwise OR, so the allowed set is
            // the union of both rather than only roles found in both.
            AllowedRoles = roles.ReadFullRecord | roles.Change;
            // These entries are FieldKey values, not TKey values, and must match a definition
            // below exactly; for example "pmactive" is the key of the field whose TKey is
            // "Active".
            DefaultColumns = new List<string>() { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "pmactive", "PMStopGeneratingDate", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemWorkOrderStatusID", "WorkOrderItemPriorityID" };
            // Sorts first by PM serial and then by item sequence, so the items of one PM stay
            // together in sequence order inside that PM's group.
            DefaultSortBy = new Dictionary<string, string> { { "PMSerialNumber", "-" }, { "WorkOrderItemSequence", "+" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // Marked as the row id, with apmitem.id as its id column, so each row is identified by
            // the PM item and not by the PM, which is repeated once per item.
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = (byte)AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.notes", IsRowId = true });
            // Shares apmitem.id as its id column with the summary field, so both link to the same
            // item record while showing different values.
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="Sequence", FieldKey = "WorkOrderItemSequence", AType = (byte)AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Numeric_Integer, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.sequence" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apmitem.technotes" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.TagList, SqlValueColumnName = "apmitem.tags" });
			// Status shows the joined status name, carries the status id for linking, and also
			// reads the status color from the joined table; when an item has no status, the left
			// join leaves all three null.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.WorkOrderItemStatus, SqlIdColumnName = "apmitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            // Priority follows the same pattern as status, taking its name and color from the
            // left-joined priority table, keyed by apmitem.workorderitempriorityid.
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.WorkOrderItemPriority, SqlIdColumnName = "apmitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apmitem.requestdate" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apmitem.warrantyservice" });
			// All sixteen item custom fields read the same JSON column, apmitem.customfields, and
			// differ only by FieldKey. Filtering and sorting are turned off for them. TKeySection
			// "WorkOrderItem" sets them apart from the PM-level custom fields further down, which
			// reuse the same TKey pattern without a section.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            // Hidden meta field with no TKey that exposes apmitem.id under the key "metapmitemid".
            // DataListInternalCriteria filters on this key by name, so renaming it here means
            // renaming it there as well.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.id", IsMeta = true });
            // The PM serial is linked through apm.id, so this column points to the parent PM while
            // the row itself is keyed by the item.
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="PMSerialNumber", FieldKey = "PMSerialNumber", AType = (byte)AyaType.PM, UiFieldDataType = UiFieldDataType.Numeric_Integer, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.stopgeneratingdate" });
			// The FieldKey is lowercase "pmactive" while the TKey is the shared "Active" label;
			// DefaultColumns refers to the FieldKey.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apm.active" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.nextservicedate" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.generatedate" });
			// Customer, HeadOffice, Project and Contract each carry the joined record's id as well
			// as its name, with AType set to the matching type. For a PM with no customer, the
			// left join leaves both columns null, and the head office is null as well because it
			// is reached through the customer row.
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey ="Customer",UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.Customer,SqlIdColumnName = "acustomer.id",SqlValueColumnName = "acustomer.name" });
			// The FieldKey uses a "workorder" prefix even though the value comes from the head
			// office joined through the PM's customer; the key must stay as it is for
			// DefaultColumns and any saved column choices that use it.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
			// Reuses the WorkOrderSummary label for the PM notes, while the item notes appear
			// under WorkOrderItemSummary; the two fields read different tables.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.notes" });
			// PM-level tags from apm.tags, kept separate from the item tags field, which reads
			// apmitem.tags.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.TagList, SqlValueColumnName = "apm.tags" });
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey ="Project",UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.Project,SqlIdColumnName = "aproject.id",SqlValueColumnName = "aproject.name"} );
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = (byte)AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name"} );
			// The reference numbers, contact name and onsite flag are plain columns of apm with no
			// id column, so they show values only and link to no record.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.internalreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customerreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customercontactname" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apm.onsite" });
			// The postal address fields (address, city, region, country, code) come from apm's
			// post columns, and the delivery address fields that follow use the columns without
			// the "post" prefix.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postaddress" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcity" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postregion" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcountry" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcode" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.address" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.city" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.region" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.country" });
			// The delivery postal code is read from apm.addresspostal, unlike the postal-address
			// code above, which comes from apm.postcode.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.addresspostal" });
			// Latitude and longitude are typed Numeric_Float so they are handled as decimal
			// numbers rather than text.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Numeric_Float, SqlValueColumnName = "apm.latitude" });
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Numeric_Float, SqlValueColumnName = "apm.longitude" });
			// All sixteen PM-level custom fields read the one JSON column apm.customfields, with
			// filtering and sorting disabled. They have no TKeySection, which separates them from
			// the item custom fields that share the same numbering.
			FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
        }

        /// <summary>
        /// Builds a new list on each call holding a single filter option. The result depends on
        /// none of the arguments, so every user and every client criteria string gets the same
        /// extra filter.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            List<DataListFilterOption> l = new List<DataListFilterOption>();
            // Targets the hidden meta column by its FieldKey, defined in the constructor over
            // apmitem.id.
            var f1 = new DataListFilterOption { Column = "metapmitemid" };
            // A not-equal comparison against the "*NULL*" token on the item id column. That column
            // is null exactly for the rows the left join makes for a PM that has no items.
            f1.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
            // The option is added only after its item is filled in, so the returned list always
            // holds one fully built filter.
            l.Add(f1);
            return l;
        }
    }
}
