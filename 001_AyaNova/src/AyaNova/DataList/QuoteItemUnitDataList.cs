/*
 * Defines a data list in which each row is one unit attached to a quote item, together with fields
 * from that item, its quote and the quote's customer, head office, project, contract, status and
 * preparing user. The constructor fills in the inherited list settings: the SQL FROM text, the
 * allowed roles, the default columns and sort, and the field definitions that map each FieldKey to
 * SQL columns. DataListInternalCriteria then adds server-side filters. It always drops rows that
 * have no quote item unit, and it can narrow the list to one unit or one unit model named in a
 * client criteria string. Those filters name meta FieldKeys defined in the constructor, so the two
 * parts must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;

namespace AyaNova.DataList
{
    /// <summary>
    /// Implementing IDataListInternalCriteria obliges this list to supply DataListInternalCriteria,
    /// which adds filters on top of whatever the client sends.
    /// </summary>
    internal class QuoteItemUnitDataList : DataListProcessingBase, IDataListInternalCriteria
    {

        /// <summary>
        /// Builds the whole list definition in one pass. Each later setting refers to names set up
        /// here: FieldKeys in the columns and sort, and table aliases from SQLFrom in the field
        /// definitions.
        /// </summary>
        public QuoteItemUnitDataList(long translationId)
        {

        // This must be set before the role lookup below, which reads DefaultListAType to choose
        // the role set.
        DefaultListAType = Biz.AyaType.Quote;
        // Every join is a left join, so a quote with no items, or an item with no units, still
        // yields a row with null unit columns; the internal criteria filter removes those rows. A
        // quote item with three units yields three rows, and the quote and item values repeat on
        // each. Every table name or alias used in a SqlValueColumnName, SqlIdColumnName or
        // SqlColorColumnName below must appear in this text.
        SQLFrom = @"from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) left join aquoteitemunit on aquoteitem.id=aquoteitemunit.quoteitemid left join aunit on (aquoteitemunit.unitid=aunit.id) ";
        // The role set is taken for Quote, not for Unit, so access to this list follows quote
        // permissions.
        var rs = Biz.BizRoles.GetRoleSet(DefaultListAType);
        // Combines two role flag sets with bitwise OR, so a user holding either the full-read
        // roles or the change roles for quotes is allowed.
        AllowedRoles = rs.ReadFullRecord | rs.Change;

            // Entries are FieldKeys, not TKeys, and each must match a FieldKey defined below. For
            // example, "WorkOrderItemUnit" refers to the field whose TKey is "Unit".
            DefaultColumns = new System.Collections.Generic.List<string>() {
        "QuoteSerialNumber","WorkOrderItemSequence","WorkOrderItemSummary","Customer","QuoteQuoteRequestDate","WorkOrderItemUnit","WorkOrderItemUnitNotes"
        };

        // Keys are FieldKeys from the definitions below, and the values are direction markers. The
        // quote serial and unit carry "-" while the item sequence carries "+".
        DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>
        {
			{"QuoteSerialNumber", "-"},
			{"WorkOrderItemSequence", "+"},
			{"WorkOrderItemUnit", "-"}
        };


         // A fresh list replaces any definitions held before, so the list offers only the fields
         // added below.
         FieldDefinitions = new List<DataListFieldDefinition>();

         // This is the only field marked IsRowId, so each row is identified by aquoteitemunit.id.
         // The displayed text is the unit's serial from the joined aunit table, and the id column
         // is the quote item unit's id, not aunit.id.
         this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Unit", FieldKey = "WorkOrderItemUnit", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Unit, SqlIdColumnName = "aquoteitemunit.id", SqlValueColumnName = "aunit.serial", IsRowId = true });
 		// Shares the same id column as the unit field above but shows the notes stored on the
 		// quote item unit link row rather than on the unit itself.
 		this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemUnitNotes", FieldKey = "WorkOrderItemUnitNotes", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Unit, SqlIdColumnName = "aquoteitemunit.id", SqlValueColumnName = "aquoteitemunit.notes" }); 
    // The sixteen unit custom fields all read the one aquoteitemunit.customfields column and
    // differ only in the number in their TKey and FieldKey. Each is marked as not filterable and
    // not sortable, and TKeySection places them under WorkOrderItemUnit.
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom1", FieldKey="workorderitemunitcustom1", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom2", FieldKey="workorderitemunitcustom2", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom3", FieldKey="workorderitemunitcustom3", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom4", FieldKey="workorderitemunitcustom4", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom5", FieldKey="workorderitemunitcustom5", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom6", FieldKey="workorderitemunitcustom6", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom7", FieldKey="workorderitemunitcustom7", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom8", FieldKey="workorderitemunitcustom8", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom9", FieldKey="workorderitemunitcustom9", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom10", FieldKey="workorderitemunitcustom10", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom11", FieldKey="workorderitemunitcustom11", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom12", FieldKey="workorderitemunitcustom12", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom13", FieldKey="workorderitemunitcustom13", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom14", FieldKey="workorderitemunitcustom14", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom15", FieldKey="workorderitemunitcustom15", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemUnitCustom16", FieldKey="workorderitemunitcustom16", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitemunit.customfields", TKeySection="WorkOrderItemUnit"});

    // Meta field read by DataListInternalCriteria for its not-null filter. Renaming this FieldKey
    // without changing that method would stop the filter from matching this column.
    this.FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaquoteitemunitid", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aquoteitemunit.id", SqlValueColumnName = "aquoteitemunit.id", IsMeta = true });
// Holds the unit's own id from the link row. The Unit branch of DataListInternalCriteria compares
// this column to the client id.
this.FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaunit", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aquoteitemunit.unitid", SqlValueColumnName = "aquoteitemunit.unitid", IsMeta = true });
// Reaches the unit model through the aunit join, so it is null whenever a row has no unit. The
// UnitModel branch of DataListInternalCriteria filters on it.
this.FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaunitmodel", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aunit.unitmodelid", SqlValueColumnName = "aunit.unitmodelid", IsMeta = true });
// The summary text comes from aquoteitem.notes, and AType is WorkOrderItem even though the table
// is the quote item.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.notes" });
// Sequence is typed Decimal, so it is sorted and filtered as a number; it appears in the default
// sort after the quote serial.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.sequence" });
// No SqlIdColumnName is set here or for the other plain item fields below, so these carry only a
// value, with no linked record id.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquoteitem.technotes" });
// The Tag data type marks aquoteitem.tags as tags rather than plain text.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tag, SqlValueColumnName = "aquoteitem.tags" });
// Status name and color come from aworkorderitemstatus through the item's workorderitemstatusid
// join. An item without a status gives nulls for both.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aquoteitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
// Priority is resolved the same way as status, through the aworkorderitempriority join, supplying
// both a name and a color.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aquoteitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
// This is the item-level request date. The quote's own request date is the separate
// QuoteQuoteRequestDate field, which is in the default columns.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquoteitem.requestdate" });
// Boolean flag read straight from the quote item row.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquoteitem.warrantyservice" });
// The sixteen item custom fields all read aquoteitem.customfields, are marked as not filterable
// and not sortable, and are grouped under the WorkOrderItem section.
this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom1", FieldKey="workorderitemcustom1", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom2", FieldKey="workorderitemcustom2", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom3", FieldKey="workorderitemcustom3", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom4", FieldKey="workorderitemcustom4", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom5", FieldKey="workorderitemcustom5", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom6", FieldKey="workorderitemcustom6", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom7", FieldKey="workorderitemcustom7", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom8", FieldKey="workorderitemcustom8", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom9", FieldKey="workorderitemcustom9", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom10", FieldKey="workorderitemcustom10", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom11", FieldKey="workorderitemcustom11", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom12", FieldKey="workorderitemcustom12", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom13", FieldKey="workorderitemcustom13", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom14", FieldKey="workorderitemcustom14", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom15", FieldKey="workorderitemcustom15", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderItemCustom16", FieldKey="workorderitemcustom16", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquoteitem.customfields", TKeySection="WorkOrderItem"});

    // Meta id of the quote item, taken from aquoteitem.id. It is null on quote rows that have no
    // items.
    this.FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaquoteitemid", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.id", IsMeta = true });
// The quote serial is typed Decimal and is linked to the quote record through aquote.id. It is the
// first default column and the first default sort key.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteSerialNumber", FieldKey = "QuoteSerialNumber", AType = AyaType.Quote, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aquote.id", SqlValueColumnName = "aquote.serial" });
// The customer name and id come from the acustomer join on aquote.customerid.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Customer", FieldKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
// The head office is reached in two steps, quote to customer to head office. It is null when the
// quote has no customer or the customer has no head office.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
// The value comes from the aprepuser alias of auser declared in SQLFrom, while the id is read from
// the quote's own preparedbyid. The alias here and in the join text must match.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuotePreparedByID", FieldKey = "QuotePreparedByID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.User, SqlIdColumnName = "aquote.preparedbyid", SqlValueColumnName = "aprepuser.name" });
// Uses the quote's laststatusid, so only the latest status name and color are shown, not a status
// history.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteStatusType", FieldKey = "QuoteQuoteStatusType", UiFieldDataType = UiFieldDataType.String, AType = AyaType.QuoteStatus, SqlIdColumnName = "aquote.laststatusid", SqlColorColumnName = "aquotestatus.color", SqlValueColumnName = "aquotestatus.name" });
// The FieldKey says workordernotes, but the value is the quote's notes column.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.notes" });
// The quote's tags are separate from the item tags in WorkOrderItemTags, which read
// aquoteitem.tags.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tag, SqlValueColumnName = "aquote.tags" });
// The project name and id come through the left join on aquote.projectid, so they are null when no
// project is set.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Project", FieldKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.internalreferencenumber" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.customerreferencenumber" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.customercontactname" });
// This is the quote's request date from aquote.requested, and it is one of the default columns.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteRequestDate", FieldKey = "QuoteQuoteRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.requested" });
// The valid-until, submitted and approved dates each map to their own aquote column and are typed
// Date.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteValidUntilDate", FieldKey = "QuoteValidUntilDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.validuntil" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateSubmitted", FieldKey = "QuoteDateSubmitted", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.submitted" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateApproved", FieldKey = "QuoteDateApproved", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.approved" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteIntroduction", FieldKey = "QuoteIntroduction", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.introduction" });
// Boolean read from aquote.onsite.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquote.onsite" });
// The fields from here to workorderpostcode read the postal address columns. The following five
// read the delivery address columns (address, city, region, country, addresspostal).
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.postaddress" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.postcity" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.postregion" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.postcountry" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.postcode" });
// The delivery address set starts here. Its FieldKeys drop the "post" part used by the postal set
// just above.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.address" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.city" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.region" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.country" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aquote.addresspostal" });
// Latitude and longitude are typed Decimal, so they behave as numbers, not text.
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.latitude" });
this.FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.longitude" });
// The sixteen quote-level custom fields read aquote.customfields. Unlike the item and unit custom
// fields, they set no TKeySection.
this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom1", FieldKey="workordercustom1", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom2", FieldKey="workordercustom2", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom3", FieldKey="workordercustom3", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom4", FieldKey="workordercustom4", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom5", FieldKey="workordercustom5", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom6", FieldKey="workordercustom6", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom7", FieldKey="workordercustom7", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom8", FieldKey="workordercustom8", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom9", FieldKey="workordercustom9", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom10", FieldKey="workordercustom10", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom11", FieldKey="workordercustom11", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom12", FieldKey="workordercustom12", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom13", FieldKey="workordercustom13", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom14", FieldKey="workordercustom14", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom15", FieldKey="workordercustom15", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});
    this.FieldDefinitions.Add(new DataListFieldDefinition() {TKey="WorkOrderCustom16", FieldKey="workordercustom16", IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="aquote.customfields"});

        }//eoc

    /// <summary>
    /// Returns the filters that are always applied for this list. There are one or two of them,
    /// depending on whether clientCriteria names a valid unit or unit model.
    /// </summary>
    public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, Biz.AuthorizationRoles userRoles, String clientCriteria)
    {
        // Every return path hands back this list, so the not-null filter added next is present
        // even when the client criteria are rejected.
        var r = new List<AyaNova.Models.DataListFilterOption>();

        //ALWAYS add this, we never need to see the "unit" record, we need to see the joined records of "units" as part of the workorder etc

        var metaOpClause = new AyaNova.Models.DataListFilterOption {Column = "metaquoteitemunitid" };
        // Applied to metaquoteitemunitid, this filter removes the rows the left joins produce for
        // quotes or items that have no unit.
        metaOpClause.Items.Add(new AyaNova.Models.DataListColumnFilter { value = "*NULL*", op = "!="});
        r.Add(metaOpClause);

        //client criteria is "id,type" where type is a unit or a unit model
        var criterias = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
        // A null criteria string becomes "", and splitting that gives one empty part. Input such
        // as "" or "42" has fewer than two parts, so only the base filter is returned. Parts after
        // the second are ignored.
        if (criterias.Length > 1)
        {
            // If the type part is not an integer, for example "42,x", the method returns with only
            // the base filter.
            int t = 0;
            if (!int.TryParse(criterias[1], out t))
                return r;
            // Casting any int to the enum succeeds even when no member has that value, so the
            // check below is what limits the type to Unit or UnitModel.
            var type = (AyaType)t;
            // Any other type number, valid or not, leaves just the base filter.
            if (type != AyaType.Unit && type != AyaType.UnitModel)
                return r;

            // The id is parsed only to check it. The filter below uses the trimmed text, so " 042
            // " passes this check as 42 but is sent on as "042".
            long id = 0;
            if (!long.TryParse(criterias[0], out id))
                return r;
            // A zero id returns only the base filter. Negative ids are not rejected here.
            if (id == 0)
                return r;

            // Only Unit and UnitModel can reach this switch, so no default case is needed.
            switch (type)
            {
                // Unit case: matches the link row's unitid against the id, so a unit appearing on
                // several quote items gives one row per item.
                case AyaType.Unit:
                    // The Column value must equal the FieldKey "metaunit" defined in the
                    // constructor.
                    var c = new AyaNova.Models.DataListFilterOption { Column = "metaunit" };
                    c.Items.Add(new AyaNova.Models.DataListColumnFilter { value = criterias[0], op = "=" });
                    r.Add(c);
                    break;
                // Unit model case: compares aunit.unitmodelid, so the list shows every quote item
                // unit whose unit belongs to that model.
                case AyaType.UnitModel:
                    // The Column value must equal the FieldKey "metaunitmodel" from the
                    // constructor, which reads aunit.unitmodelid.
                    var c2 = new AyaNova.Models.DataListFilterOption { Column = "metaunitmodel" };
                    c2.Items.Add(new AyaNova.Models.DataListColumnFilter { value = criterias[0], op = "=" });
                    r.Add(c2);
                    break;
            }
        }
        // With valid criteria the list holds two filters: the not-null one and the unit or unit
        // model one.
        return r;
    }
      
  }//eoc
}//eons
