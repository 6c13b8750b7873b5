/*
 * Builds a data list of work order labor records, with columns drawn from the labor entry, its
 * work order item and the parent work order, plus that order's customer, head office, project,
 * contract and status lookups. The constructor sets the SQL FROM clause, the roles allowed to open
 * the list, the default columns and sort order, and one field definition per selectable column.
 * Each definition ties a FieldKey to the SQL column whose value it shows and, where set, to the id
 * column of the record it links to. DataListInternalCriteria adds filters on top of the user's
 * own: one on the labor id meta field every time, and one on the labor user meta field when the
 * client criteria string names a user. Those filters refer to the meta FieldKeys by name, so the
 * two methods must stay in step.
 */
using AyaNova.Models;
using System.Linq;
using AyaNova.Biz;
using System.Collections.Generic;

namespace AyaNova.DataList
{
	/// <summary>
	/// Implements IDataListInternalCriteria, so besides its column setup this list supplies filters
	/// of its own, built from the current request, in DataListInternalCriteria below.
	/// </summary>
	internal class WorkOrderItemLaborDataList : DataListProcessingBase, IDataListInternalCriteria
	{
		/// <summary>
		/// Does all the list configuration through property assignments and runs no queries itself;
		/// translationId is accepted but nothing in this constructor reads it.
		/// </summary>
		public WorkOrderItemLaborDataList(long translationId)
		{
			// The list's main record type is the work order, and the role check below is looked up
			// from this same value, so changing it also changes who may open the list.
			DefaultListAType = AyaType.WorkOrder;
			// The chain of left joins gives one row per work order, item and labor combination.
			// For example, an item with two labor entries yields two rows, while an item with no
			// labor still yields one row with null labor columns. Any new SqlValueColumnName or
			// SqlIdColumnName below must name a table or column reachable through these joins.
			SQLFrom = @"
			from viewworkorder
			left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id)
			left join acustomer on (viewworkorder.customerid=acustomer.id)
			left join aheadoffice on (acustomer.headofficeid=aheadoffice.id)
			left join aproject on (viewworkorder.projectid=aproject.id)
			left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid 
			left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id)
			left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id)
			left join aworkorderitemlabor on aworkorderitem.id=aworkorderitemlabor.workorderitemid
			left join auser on (aworkorderitemlabor.userid=auser.id)
			left join aservicerate on (aworkorderitemlabor.servicerateid=aservicerate.id)
			left join ataxcode on (aworkorderitemlabor.taxcodesaleid=ataxcode.id)
			";

			// The roles come from the work order role set rather than a labor-specific one, so
			// access to this list follows work order permissions.
			var roleset = BizRoles.GetRoleSet(DefaultListAType);
			// The bitwise OR combines both role groups, so a user holding either the full-read
			// roles or the change roles passes.
			AllowedRoles = roleset.ReadFullRecord | roleset.Change;

			// Each entry must match a FieldKey defined below exactly, including case; all eight
			// listed here do, for example WorkOrderItemSequence, whose TKey is only Sequence.
			DefaultColumns = new List<string> { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary",
				"Customer",
				"WorkOrderServiceDate",
				"WorkOrderItemLaborUserID",
				"WorkOrderItemLaborServiceRateQuantity",
				"WorkOrderItemLaborServiceRateID",


			 };

			// Sorts on the serial number with "-", then on item sequence and labor user with "+";
			// the keys are FieldKeys, like the default columns.
			DefaultSortBy = new Dictionary<string, string> { {"WorkOrderSerialNumber", "-"}, {"WorkOrderItemSequence", "+"}, {"WorkOrderItemLaborUserID", "+"} };

			//field definitions
			FieldDefinitions = new List<DataListFieldDefinition>();


			// IsRowId on this field makes the labor record id (aworkorderitemlabor.id) the
			// identity of each row, while the displayed value is the user's name taken through the
			// auser join.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborUserID", FieldKey = "WorkOrderItemLaborUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemLabor, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "auser.name", IsRowId = true });
			// Shows the quantity stored on the labor record; Float keeps fractional quantities
			// such as 1.5 intact.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborServiceRateQuantity", FieldKey = "WorkOrderItemLaborServiceRateQuantity", AType = AyaType.WorkOrderItemLabor, UiFieldDataType = UiFieldDataType.Float, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "aworkorderitemlabor.serviceratequantity" });
			// Displays the service rate name but links to the rate through the labor record's
			// servicerateid, so a null rate id leaves both the link and the name empty.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborServiceRateID", FieldKey = "WorkOrderItemLaborServiceRateID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.ServiceRate, SqlIdColumnName = "aworkorderitemlabor.servicerateid", SqlValueColumnName = "aservicerate.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborServiceStartDate", FieldKey = "WorkOrderItemLaborServiceStartDate", AType = AyaType.WorkOrderItemLabor, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "aworkorderitemlabor.servicestartdate" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborServiceStopDate", FieldKey = "WorkOrderItemLaborServiceStopDate", AType = AyaType.WorkOrderItemLabor, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "aworkorderitemlabor.servicestopdate" });
			// Has no SqlIdColumnName or AType, so the value is shown as plain text with no linked
			// record; the same holds for the other definitions that set only SqlValueColumnName.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborServiceDetails", FieldKey = "WorkOrderItemLaborServiceDetails", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemlabor.servicedetails" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborNoChargeQuantity", FieldKey = "WorkOrderItemLaborNoChargeQuantity", AType = AyaType.WorkOrderItemLabor, UiFieldDataType = UiFieldDataType.Float, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "aworkorderitemlabor.nochargequantity" });
			// The id comes from taxcodesaleid on the labor record and the name from the ataxcode
			// join built on that same column.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLaborTaxRateSaleID", FieldKey = "WorkOrderItemLaborTaxRateSaleID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "aworkorderitemlabor.taxcodesaleid", SqlValueColumnName = "ataxcode.name" });
			// Hidden meta column holding the labor id; DataListInternalCriteria filters on the
			// FieldKey metawoitemlaborid on every call, so renaming this key would break that
			// filter.
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitemlaborid", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aworkorderitemlabor.id", SqlValueColumnName = "aworkorderitemlabor.id", IsMeta = true });
			// Hidden meta column holding the labor user id; DataListInternalCriteria matches the
			// FieldKey metauser when the client criteria names a user.
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metauser", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "aworkorderitemlabor.userid", SqlValueColumnName = "aworkorderitemlabor.userid", IsMeta = true });
			// The column labeled as the item summary reads aworkorderitem.notes, and its id links
			// to the work order item.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Int, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitem.technotes" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitem.tags" });
			// Besides the name and id, SqlColorColumnName pulls the status color from the
			// aworkorderitemstatus join; the priority field below works the same way.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aworkorderitem.warrantyservice" });
			// All sixteen item custom fields read the same aworkorderitem.customfields column and
			// differ only by FieldKey suffix 1 to 16. They are excluded from filtering and
			// sorting, and TKeySection groups them under WorkOrderItem.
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
			// The serial number links to the work order itself through viewworkorder.id, so
			// opening this cell leads to the parent work order, not the labor record.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Int, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
			// The head office is reached through the customer's headofficeid, so a work order
			// whose customer has no head office shows this column empty.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
			// The status shown is the one referenced by the work order's laststatusid, with its
			// color taken from aworkorderstatus.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });
			FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
			// Reads viewworkorder.completebydate under the FieldKey WorkOrderCloseByDate; a second
			// definition further down uses the same FieldKey with a different column.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "viewworkorder.onsite" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" });
			// Latitude and longitude are Float so that decimal coordinates are kept as numbers.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Float, SqlValueColumnName = "viewworkorder.latitude" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Float, SqlValueColumnName = "viewworkorder.longitude" });

			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
			// The column name has no table prefix, so SQL resolves it from whichever joined source
			// has a column of that name; if another joined table gains a column with the same
			// name, the reference becomes ambiguous. The same applies to durationtocompleted
			// below.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = @"expwoage" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = @"durationtocompleted" });
			// The sixteen work order custom fields all read viewworkorder.customfields and can be
			// neither filtered nor sorted, mirroring the item custom fields above but grouped
			// under the WorkOrder section.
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
		/// Returns the filters this list adds on its own, built from clientCriteria, a
		/// comma-separated string of the form "id,type". The first filter is added on every call. A
		/// user filter is appended only when the string parses to a nonzero id followed by the
		/// integer value of AyaType.User. The current user id and roles are accepted but not read
		/// here.
		/// </summary>
		public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
		{
			// Starts with an empty list so that each early return below hands back the forced
			// labor filter alone.
			var result = new List<DataListFilterOption>();
		
		//ALWAYS force this criteria so only WOI in this list are returned 
			result.Add(new DataListFilterOption()
				{
					Column = @"metawoitemlaborid",
					Items = {
						new DataListColumnFilter()
						{
							// Because this filter is always present, the returned list is never
							// empty, whatever the client sends.
							value = "*NULL*", //special sql convert to "is null or is not null"
							op = "!="
						}
					}
				}
			);

			//if criteria is specified use it
			//Remember handling vagaries of javascript and only send back if recognized info and if not return default above
			//this is which user but it's important that user roles select only user they are allowed to see
			var useritemfilter = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
			// A null criteria becomes "", which splits into a single empty element, so null, "",
			// or a lone value such as "42" all skip this block and get only the forced filter.
			// Elements after the second, as in "42,N,7", are ignored.
			if (useritemfilter.Length > 1)
			{
				//is second value an enum recognized type?
				if (!int.TryParse(useritemfilter[1], out int intoi))
					return result;//user custom or default as no recognizeable value so go with default
				// Casting an int to an enum does not check that the value is defined, so any
				// parsed number gets through here and is only sorted out by the comparison that
				// follows.
				var enumtemoption = (AyaType)intoi;
				// Only AyaType.User is recognized; any other type number, such as the value for a
				// work order, falls back to the forced filter alone.
				if (enumtemoption != AyaType.User)
					return result;//only user is supported; go with default
				//is first value a recognizeable id?
				if (!long.TryParse(useritemfilter[0], out long itemid))
					return result; //user custom or default as no recognizeable value so go with default	
				// An id of 0 is treated like an unparseable one and adds no user filter. Negative
				// values parse, so "-5" would still get through.
				if(itemid==0L)
					return result; //user custom or default as no recognizeable value so go with default					
				
				if (enumtemoption == AyaType.User)
				{
					// Example: for "42,N", where N is the integer value of AyaType.User, the split
					// and trim give "42" and "N". N parses and matches User, and 42 parses and is
					// nonzero, so this adds metauser = "42" after the labor filter.
					result.Add(new DataListFilterOption()
					{
						Column = @"metauser",
						Items = {
							new DataListColumnFilter()
							{
								// The filter value is the trimmed text from the client, not the
								// parsed long, so a string such as "+42" that long.TryParse
								// accepts is passed on exactly as written.
								value = useritemfilter[0],
								op = "="
							}
						}
					}
				);
					// Returns with both filters, so the list is narrowed to labor rows whose
					// userid equals the given id.
					return result;
				}
			}
			// Reached when there were fewer than two elements; the result then holds only the
			// forced labor filter.
			return result;
		}
	}
}
