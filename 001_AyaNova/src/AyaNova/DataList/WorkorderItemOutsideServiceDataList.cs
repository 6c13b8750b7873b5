/*
 * Builds a server-side data list with one row per work order item outside-service record, shown
 * alongside its item, its work order and that order's customer, status and addresses. The
 * constructor fills inherited list settings: the SQL FROM clause, the roles allowed to read the
 * list, the default columns and sort, and field definitions mapping each column key to SQL value,
 * id and color columns. DataListInternalCriteria adds a fixed filter on the meta outside-service
 * id field, narrowing the left-joined query to rows carrying an outside-service record. Keys used
 * in columns, sort and criteria must match a FieldKey in FieldDefinitions.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;
namespace AyaNova.DataList
{
	/// <summary>
	/// All settings the constructor writes go to members inherited from DataListProcessingBase, and
	/// implementing IDataListInternalCriteria lets the class supply a filter of its own through
	/// DataListInternalCriteria.
	/// </summary>
	internal class WorkOrderItemOutsideServiceDataList : DataListProcessingBase, IDataListInternalCriteria
	{
		public WorkOrderItemOutsideServiceDataList(long translationId)
		{
			// Rows are outside-service records, yet the list is registered under the work order
			// type. This must be set before the role lookup below, which reads it.
			DefaultListAType = AyaType.WorkOrder;
			// Every join is a left join, so each work order produces at least one row even with no
			// items, and each item produces at least one row even with no outside-service record;
			// those rows have null outside-service columns. avendor is joined twice, as vendto and
			// vendvia, because an outside-service record points to two vendors, and the vendor
			// fields name these aliases. Example: one work order whose item A has two
			// outside-service records and item B none gives three rows before filtering.
			SQLFrom = @"from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) left join aworkorderitemoutsideservice on aworkorderitem.id=aworkorderitemoutsideservice.workorderitemid left join aunit on (aworkorderitemoutsideservice.unitid=aunit.id) left join avendor as vendto on (aworkorderitemoutsideservice.vendorsenttoid=vendto.id) left join avendor as vendvia on (aworkorderitemoutsideservice.vendorsentviaid=vendvia.id) left join ataxcode on (aworkorderitemoutsideservice.taxcodeid=ataxcode.id) ";
			// Access follows work order permissions: the role set comes from the type set just
			// above, and its read-full-record and change role flags are combined with a bitwise
			// OR.
			BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
			AllowedRoles = brs.ReadFullRecord | brs.Change;
			// Each name here is a FieldKey defined below. The ten default columns lead with the
			// work order serial and item sequence and end with the sent, ETA and returned dates.
			DefaultColumns = new List<string> { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "WorkOrderServiceDate", "WorkOrderItemOutsideServiceUnit", "WorkOrderItemOutsideServiceVendorSentToID", "WorkOrderItemOutsideServiceDateSent", "WorkOrderItemOutsideServiceDateETA", "WorkOrderItemOutsideServiceDateReturned" };
			// Keys must be field keys from the definitions below. The values are direction
			// markers: '-' for the serial, '+' for the item sequence and the date sent.
			DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>{
			{"WorkOrderSerialNumber","-"},
			{"WorkOrderItemSequence","+"},
			{"WorkOrderItemOutsideServiceDateSent","+"}
			};
			// Rebuilt on each constructor call. Each definition links a FieldKey, used by columns,
			// sort and criteria, with a translation key for its heading and the SQL column that
			// supplies its value. Where SqlIdColumnName and AType are also set, the cell also
			// carries that id and type.
			FieldDefinitions = new List<DataListFieldDefinition>();
			// The row id is the outside-service id, not the unit id. One work order item can have
			// outside-service rows, and one work order can have many items, so only the
			// outside-service id identifies a single row of this list, and opening this cell opens
			// that outside-service record.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Unit", FieldKey = "WorkOrderItemOutsideServiceUnit", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemOutsideService, SqlIdColumnName = "aworkorderitemoutsideservice.id", SqlValueColumnName = "aunit.serial", IsRowId = true });
			// Reads the name through the vendto alias of the first avendor join. The id comes from
			// the outside-service row, so with no sent-to vendor both id and name are null.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceVendorSentToID", FieldKey = "WorkOrderItemOutsideServiceVendorSentToID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Vendor, SqlIdColumnName = "aworkorderitemoutsideservice.vendorsenttoid", SqlValueColumnName = "vendto.name" });
			// Same vendor table as the sent-to field, read through the second alias vendvia, which
			// keeps the two vendor names apart within one row.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceVendorSentViaID", FieldKey = "WorkOrderItemOutsideServiceVendorSentViaID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Vendor, SqlIdColumnName = "aworkorderitemoutsideservice.vendorsentviaid", SqlValueColumnName = "vendvia.name" });
			// Plain value fields like this one set no id column and no AType, so the cell carries
			// only its text.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceRMANumber", FieldKey = "WorkOrderItemOutsideServiceRMANumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemoutsideservice.rmanumber" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceTrackingNumber", FieldKey = "WorkOrderItemOutsideServiceTrackingNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemoutsideservice.trackingnumber" });
			// The three outside-service dates are typed Date. Unquoted SQL identifiers are
			// case-insensitive, so the mixed case in SentDate does not change which column it
			// names.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceDateSent", FieldKey = "WorkOrderItemOutsideServiceDateSent", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitemoutsideservice.SentDate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceDateETA", FieldKey = "WorkOrderItemOutsideServiceDateETA", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitemoutsideservice.etadate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceDateReturned", FieldKey = "WorkOrderItemOutsideServiceDateReturned", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitemoutsideservice.returndate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemOutsideServiceNotes", FieldKey = "WorkOrderItemOutsideServiceNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemoutsideservice.notes" });
			// The heading uses the generic translation key Tax while the field key stays specific,
			// so column, sort and filter references must use WorkOrderItemOutsideServiceTaxCode.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tax", FieldKey = "WorkOrderItemOutsideServiceTaxCode", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "aworkorderitemoutsideservice.taxcodeid", SqlValueColumnName = "ataxcode.name" });
			// Hidden meta field whose FieldKey is the one DataListInternalCriteria filters on.
			// Both its value and its id are the outside-service id, the same column the unit field
			// uses as row id. Renaming this key without changing the criterion would leave the
			// criterion naming no field.
			FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metawoitemoutsideserviceid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aworkorderitemoutsideservice.id", SqlValueColumnName = "aworkorderitemoutsideservice.id", IsMeta = true });
			// Shows the item's notes under the summary heading but carries the item id, so this
			// cell leads to the work order item rather than the outside-service record.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
			// Shares the item id with the summary field, so both cells lead to the same work order
			// item.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitem.technotes" });
			// Read from the item's own tags column; the work order's tags are a separate field
			// further down under the key workordertags.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitem.tags" });
			// Name and color come from the same joined item status row. With no status set on the
			// item, the left join leaves id, name and color all null.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
			// Same pattern as the item status, against the priority table joined on
			// workorderitempriorityid.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aworkorderitem.warrantyservice" });
			// Sixteen item custom fields follow, all reading the same customfields column; only
			// their field and translation keys differ. Each is neither filterable nor sortable,
			// and TKeySection groups their headings under WorkOrderItem.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
			// Shows the serial but carries viewworkorder.id, so it leads to the work order. It is
			// also the first default sort key.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
			// acustomer is joined on the work order's customerid, so a work order without a
			// customer leaves this field and the head office field null.
			FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
			// Reached only through the customer row, joined on that customer's headofficeid; a
			// customer with no head office leaves this field null.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
			// Uses the work order view's laststatusid, joined to aworkorderstatus, for id, name
			// and color; the item status above is a different table and field.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });
			// Lower-case field keys like this one and the address keys below differ from their
			// translation keys; references elsewhere must use the FieldKey.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });
			FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "viewworkorder.onsite" });
			// The post-prefixed columns and the plain address columns that follow are two separate
			// sets on the work order view, headed by AddressPostal and Address translation keys
			// respectively.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" });
			// Latitude and longitude are typed Decimal rather than Text.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
			// Unlike the other fields, expwoage and durationtocompleted are unqualified, so SQL
			// resolves each to the single joined relation having a column of that name. A joined
			// table with a column of the same name would make the reference ambiguous.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = "expwoage" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = "durationtocompleted" });
			// The sixteen work order custom fields mirror the item ones but read
			// viewworkorder.customfields and group their headings under the WorkOrder section.
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
			FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
		}

		/// <summary>
		/// Returns the same single criterion whatever the user, roles or client criteria. A new
		/// list is built on each call, so a caller changing it does not affect later calls.
		/// </summary>
		public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
		{
			List<DataListFilterOption> criteria = new List<DataListFilterOption>();
			// Column must equal the meta field's FieldKey from the constructor.
			DataListFilterOption lfo = new DataListFilterOption { Column = "metawoitemoutsideserviceid" };
			// Pairs the *NULL* token with != so only rows having an outside-service id remain. On
			// the three-row example in SQLFrom, item A's two rows have ids and stay, item B's row
			// has a null id and is dropped, leaving two. A work order with no items is dropped the
			// same way.
			lfo.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
			criteria.Add(lfo);
			return criteria;
		}
	}//eoc
}//eons
