/*
 * Defines a data list whose rows are single part lines on quote items. The constructor sets a FROM
 * clause that runs from the quote header through its items to each item's part lines. It also
 * builds a catalogue pairing each field key with the SQL column it shows, the id column it opens
 * and, for status and priority, a color column. DataListInternalCriteria adds filters that drop
 * rows with no part line and, when the client criteria name a part, keep only lines that use that
 * part. Both filters name the meta keys metawoitempartid and metapart as strings, so those
 * FieldKeys in the constructor must keep exactly those names.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
namespace AyaNova.DataList
{
	/// <summary>
	/// Implements IDataListInternalCriteria so that filters built from the client criteria string
	/// are added to the column catalogue set in the constructor.
	/// </summary>
	internal class QuoteItemPartDataList : DataListProcessingBase, IDataListInternalCriteria
	{
		/// <summary>
		/// Sets every list property in one pass, including the meta fields that
		/// DataListInternalCriteria filters on by name.
		/// </summary>
		public QuoteItemPartDataList(long translationId)
		{
			// Quote is the type used for the role lookup below, so access to this part-line list
			// follows quote permissions rather than part permissions.
			DefaultListAType = AyaType.Quote;
			// Every join is a left join, so a quote with no items, or an item with no part lines,
			// still yields one row whose part-line columns are null; DataListInternalCriteria
			// removes those rows. Each part line yields its own row, so an item with three part
			// lines appears three times with the same item and quote values. The user table is
			// joined under the alias aprepuser so the prepared-by name can be selected as
			// aprepuser.name.
			SQLFrom = @"from aquote
left join aquotestatus on (aquote.laststatusid = aquotestatus.id)
left join acustomer on (aquote.customerid = acustomer.id)
left join aheadoffice on (acustomer.headofficeid = aheadoffice.id)
left join aproject on (aquote.projectid = aproject.id)
left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id)
left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid
left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id)
left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id)
left join aquoteitempart on aquoteitem.id=aquoteitempart.quoteitemid
left join apart on (aquoteitempart.partid=apart.id)
left join apartwarehouse on (aquoteitempart.partwarehouseid=apartwarehouse.id)
left join ataxcode on (aquoteitempart.taxpartsaleid=ataxcode.id) ";
			var roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
			// Bitwise OR merges the two role flag sets, so a role in either the full-read set or
			// the change set is included.
			AllowedRoles = roles.ReadFullRecord | roles.Change;
			// Every entry is a FieldKey defined below, not a TKey; WorkOrderItemSequence, for
			// example, is the FieldKey of the entry whose TKey is Sequence, and
			// WorkOrderItemPartPartID shows the part name from apart.
			DefaultColumns = new List<string>() { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "QuoteQuoteRequestDate", "WorkOrderItemPartPartID", "WorkOrderItemPartQuantity" };
			DefaultSortBy = new Dictionary<string, string>() { { "QuoteSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemPartPartID", "+" } };

			#region FIELD DEFINITIONS
			// Part-line fields are added first, then quote item fields, then quote header fields;
			// the sort and default column keys above refer to fields from all three groups.
			FieldDefinitions = new List<DataListFieldDefinition>();
			// IsRowId with the part-line id as its id column makes one part line the identity of
			// each row, even though the value shown is the part name read through the apart join.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPartPartID",
				FieldKey = "WorkOrderItemPartPartID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Part,
				SqlIdColumnName = "aquoteitempart.id",
				SqlValueColumnName = "apart.name",
				IsRowId = true
			});
			// Both the id and the name come from the warehouse chosen on the line, so a line
			// without a warehouse shows null here even though the row itself exists.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPartPartWarehouseID",
				FieldKey = "WorkOrderItemPartPartWarehouseID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.PartWarehouse,
				SqlIdColumnName = "aquoteitempart.partwarehouseid",
				SqlValueColumnName = "apartwarehouse.name"
			});
			// Has no AType and no id column, so the quantity is shown as a plain decimal and opens
			// nothing.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPartQuantity",
				FieldKey = "WorkOrderItemPartQuantity",
				UiFieldDataType = UiFieldDataType.Decimal,
				SqlValueColumnName = "aquoteitempart.quantity"
			});
			// This opens the part itself by the line's part id.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "PartUPC",
				FieldKey = "PartUPC",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Part,
				SqlIdColumnName = "aquoteitempart.partid",
				SqlValueColumnName = "apart.upc"
			});
			// Description and serial text are stored on the part line itself rather than read from
			// apart, so two lines for the same part can show different text.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPartDescription",
				FieldKey = "WorkOrderItemPartDescription",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Part,
				SqlIdColumnName = "aquoteitempart.id",
				SqlValueColumnName = "aquoteitempart.description"
			});
			// Despite its key, the value is the part line's own serials column, not anything from
			// a purchase order table.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "PurchaseOrderItemSerialNumbers",
				FieldKey = "PurchaseOrderItemSerialNumbers",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Part,
				SqlIdColumnName = "aquoteitempart.id",
				SqlValueColumnName = "aquoteitempart.serials"
			});
			// Joined through taxpartsaleid, so the tax code shown and opened is the one set for
			// sale on this line.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPartTaxPartSaleID",
				FieldKey = "WorkOrderItemPartTaxPartSaleID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.TaxCode,
				SqlIdColumnName = "aquoteitempart.taxpartsaleid",
				SqlValueColumnName = "ataxcode.name"
			});
			// Meta field whose value is the part-line id. DataListInternalCriteria compares it
			// with *NULL* to drop rows where the left joins found no part line. Renaming this
			// FieldKey would silently detach that filter, because the filter refers to the key by
			// string.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				FieldKey = "metawoitempartid",
				UiFieldDataType = UiFieldDataType.Meta,
				SqlIdColumnName = "aquoteitempart.id",
				SqlValueColumnName = "aquoteitempart.id",
				IsMeta = true
			});
			// Meta field carrying the raw part id of each line. DataListInternalCriteria compares
			// it with the id from the client criteria to keep only lines for one part, so the
			// FieldKey must match that filter's Column string.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				FieldKey = "metapart",
				UiFieldDataType = UiFieldDataType.Meta,
				SqlIdColumnName = "aquoteitempart.partid",
				SqlValueColumnName = "aquoteitempart.partid",
				IsMeta = true,
			});
			// Item-level fields from here open a WorkOrderItem by the quote item id; the summary
			// value is read from aquoteitem.notes.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemSummary",
				FieldKey = "WorkOrderItemSummary",
				AType = AyaType.WorkOrderItem,
				UiFieldDataType = UiFieldDataType.String,
				SqlIdColumnName = "aquoteitem.id",
				SqlValueColumnName = "aquoteitem.notes"
			});
			// Uses the same quote item id as the summary field, so both open the same item.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "Sequence",
				FieldKey = "WorkOrderItemSequence",
				AType = AyaType.WorkOrderItem,
				UiFieldDataType = UiFieldDataType.WholeNumber,
				SqlIdColumnName = "aquoteitem.id",
				SqlValueColumnName = "aquoteitem.sequence"
			});
			// Tech notes and the tags below have no id column or AType, so they only display.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemTechNotes",
				FieldKey = "WorkOrderItemTechNotes",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquoteitem.technotes"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemTags",
				FieldKey = "WorkOrderItemTags",
				UiFieldDataType = UiFieldDataType.Tags,
				SqlValueColumnName = "aquoteitem.tags"
			});
			// Adds a color column from the status table alongside its name; the item priority
			// below and the quote status further down follow the same pattern.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemWorkOrderStatusID",
				FieldKey = "WorkOrderItemWorkOrderStatusID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.WorkOrderItemStatus,
				SqlIdColumnName = "aquoteitem.workorderitemstatusid",
				SqlColorColumnName = "aworkorderitemstatus.color",
				SqlValueColumnName = "aworkorderitemstatus.name"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemPriorityID",
				FieldKey = "WorkOrderItemPriorityID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.WorkOrderItemPriority,
				SqlIdColumnName = "aquoteitem.workorderitempriorityid",
				SqlColorColumnName = "aworkorderitempriority.color",
				SqlValueColumnName = "aworkorderitempriority.name"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemRequestDate",
				FieldKey = "WorkOrderItemRequestDate",
				UiFieldDataType = UiFieldDataType.Date,
				SqlValueColumnName = "aquoteitem.requestdate"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemWarrantyService",
				FieldKey = "WorkOrderItemWarrantyService",
				UiFieldDataType = UiFieldDataType.Boolean,
				SqlValueColumnName = "aquoteitem.warrantyservice"
			});
			// Each of the sixteen item custom fields reads the whole aquoteitem.customfields
			// column and differs only in its keys. None of them is filterable or sortable. Only
			// these item custom fields set TKeySection to WorkOrderItem; the quote custom fields
			// below leave it unset.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom1",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom1",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom2",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom2",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom3",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom3",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom4",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom4",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom5",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom5",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom6",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom6",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom7",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom7",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom8",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom8",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom9",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom9",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom10",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom10",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom11",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom11",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom12",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom12",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom13",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom13",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom14",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom14",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom15",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom15",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderItemCustom16",
				TKeySection = "WorkOrderItem",
				FieldKey = "workorderitemcustom16",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquoteitem.customfields"
			});
			// Meta item id; unlike metawoitempartid, nothing in this class filters on it.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				FieldKey = "metaquoteitemid",
				UiFieldDataType = UiFieldDataType.Meta,
				SqlIdColumnName = "aquoteitem.id",
				SqlValueColumnName = "aquoteitem.id",
				IsMeta = true
			});
			// From here the fields come from the quote header, so every part line of one quote
			// repeats these values.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteSerialNumber",
				FieldKey = "QuoteSerialNumber",
				AType = AyaType.Quote,
				UiFieldDataType = UiFieldDataType.WholeNumber,
				SqlIdColumnName = "aquote.id",
				SqlValueColumnName = "aquote.serial"
			});
			// The customer and head office ids come from the joined tables, so they are null when
			// the quote has no customer or the customer has no head office.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "Customer",
				FieldKey = "Customer",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Customer,
				SqlIdColumnName = "acustomer.id",
				SqlValueColumnName = "acustomer.name"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "HeadOffice",
				FieldKey = "workorderheadoffice",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.HeadOffice,
				SqlIdColumnName = "aheadoffice.id",
				SqlValueColumnName = "aheadoffice.name"
			});
			// Opens the preparing user by aquote.preparedbyid, while the name comes through the
			// aprepuser alias joined on that same id.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuotePreparedByID",
				FieldKey = "QuotePreparedByID",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.User,
				SqlIdColumnName = "aquote.preparedbyid",
				SqlValueColumnName = "aprepuser.name"
			});
			// Shows only the status referenced by aquote.laststatusid, with the color from the
			// quote status table.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteQuoteStatusType",
				FieldKey = "QuoteQuoteStatusType",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.QuoteStatus,
				SqlIdColumnName = "aquote.laststatusid",
				SqlColorColumnName = "aquotestatus.color",
				SqlValueColumnName = "aquotestatus.name"
			});
			// Header notes, tags and address fields keep work-order-style FieldKeys such as
			// workordernotes while reading aquote columns, so any reference to them must use these
			// keys as written.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderSummary",
				FieldKey = "workordernotes",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.notes"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "Tags",
				FieldKey = "workordertags",
				UiFieldDataType = UiFieldDataType.Tags,
				SqlValueColumnName = "aquote.tags"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "Project",
				FieldKey = "Project",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Project,
				SqlIdColumnName = "aproject.id",
				SqlValueColumnName = "aproject.name"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "Contract",
				FieldKey = "Contract",
				UiFieldDataType = UiFieldDataType.String,
				AType = AyaType.Contract,
				SqlIdColumnName = "acontract.id",
				SqlValueColumnName = "acontract.name"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderInternalReferenceNumber",
				FieldKey = "WorkOrderInternalReferenceNumber",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.internalreferencenumber"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustomerReferenceNumber",
				FieldKey = "WorkOrderCustomerReferenceNumber",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.customerreferencenumber"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustomerContactName",
				FieldKey = "WorkOrderCustomerContactName",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.customercontactname"
			});
			// This is the quote-level request date used in the default columns; the item request
			// date is the separate WorkOrderItemRequestDate field.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteQuoteRequestDate",
				FieldKey = "QuoteQuoteRequestDate",
				UiFieldDataType = UiFieldDataType.Date,
				SqlValueColumnName = "aquote.requested"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteValidUntilDate",
				FieldKey = "QuoteValidUntilDate",
				UiFieldDataType = UiFieldDataType.Date,
				SqlValueColumnName = "aquote.validuntil"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteDateSubmitted",
				FieldKey = "QuoteDateSubmitted",
				UiFieldDataType = UiFieldDataType.Date,
				SqlValueColumnName = "aquote.submitted"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteDateApproved",
				FieldKey = "QuoteDateApproved",
				UiFieldDataType = UiFieldDataType.Date,
				SqlValueColumnName = "aquote.approved"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "QuoteIntroduction",
				FieldKey = "QuoteIntroduction",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.introduction"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderOnsite",
				FieldKey = "WorkOrderOnsite",
				UiFieldDataType = UiFieldDataType.Boolean,
				SqlValueColumnName = "aquote.onsite"
			});
			// The postal address fields read the aquote post columns; the delivery address fields
			// after them read the plain aquote address columns.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostalDeliveryAddress",
				FieldKey = "workorderpostaddress",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.postaddress"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostalCity",
				FieldKey = "workorderpostcity",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.postcity"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostalStateProv",
				FieldKey = "workorderpostregion",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.postregion"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostalCountry",
				FieldKey = "workorderpostcountry",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.postcountry"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostalPostal",
				FieldKey = "workorderpostcode",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.postcode"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressDeliveryAddress",
				FieldKey = "workorderaddress",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.address"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressCity",
				FieldKey = "workordercity",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.city"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressStateProv",
				FieldKey = "workorderregion",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.region"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressCountry",
				FieldKey = "workordercountry",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.country"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressPostal",
				FieldKey = "workorderaddresspostal",
				UiFieldDataType = UiFieldDataType.String,
				SqlValueColumnName = "aquote.addresspostal"
			});
			// Latitude and longitude are plain decimals with no id column, so they display and
			// open nothing.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressLatitude",
				FieldKey = "workorderlatitude",
				UiFieldDataType = UiFieldDataType.Decimal,
				SqlValueColumnName = "aquote.latitude"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "AddressLongitude",
				FieldKey = "workorderlongitude",
				UiFieldDataType = UiFieldDataType.Decimal,
				SqlValueColumnName = "aquote.longitude"
			});
			// Quote custom fields repeat the item pattern, each reading the whole
			// aquote.customfields column and neither filterable nor sortable.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom1",
				FieldKey = "workordercustom1",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom2",
				FieldKey = "workordercustom2",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom3",
				FieldKey = "workordercustom3",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom4",
				FieldKey = "workordercustom4",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom5",
				FieldKey = "workordercustom5",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom6",
				FieldKey = "workordercustom6",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom7",
				FieldKey = "workordercustom7",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom8",
				FieldKey = "workordercustom8",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom9",
				FieldKey = "workordercustom9",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom10",
				FieldKey = "workordercustom10",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom11",
				FieldKey = "workordercustom11",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom12",
				FieldKey = "workordercustom12",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom13",
				FieldKey = "workordercustom13",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom14",
				FieldKey = "workordercustom14",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom15",
				FieldKey = "workordercustom15",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				TKey = "WorkOrderCustom16",
				FieldKey = "workordercustom16",
				IsCustomField = true,
				IsFilterable = false,
				IsSortable = false,
				SqlValueColumnName = "aquote.customfields"
			});
			#endregion

		}


		//default filter returns only quote items that have a part record
		public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
		{
			//client criteria is "ID,ATYPE" so d[0] is ID and d[1] is AType

			List<DataListFilterOption> rVal = new List<DataListFilterOption>();
			//SAFETY - always exclude null records (these are the header records of quote without any attendant item)
			DataListFilterOption nullCheckOpts = new DataListFilterOption { Column = "metawoitempartid" };
			// The != *NULL* pair removes rows whose part-line id is null. That covers both quotes
			// with no items and items with no part lines, because either case leaves the
			// left-joined aquoteitempart columns empty.
			nullCheckOpts.Items.Add(new DataListColumnFilter
			{
				value = "*NULL*",
				op = "!="
			});
			// Added before any parsing, so every return below, including the early ones on bad
			// input, still carries this filter.
			rVal.Add(nullCheckOpts);

			// Null criteria become an empty string, which splits into one empty element, so the
			// length test below fails and only the null filter is returned. Trim allows spaces, so
			// " 42 , 7 " yields "42" and "7".
			var d = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
			// Needs at least an id and a type; any elements after the second are ignored.
			if (d.Length > 1)
			{
				int nType = 0;
				// A type that is not a whole number, as in "42,abc", ends here with only the null
				// filter.
				if (!int.TryParse(d[1], out nType)) { return rVal; }

				// Any int casts to AyaType even when no member has that value; the next test turns
				// away every type but Part.
				AyaType aType = (AyaType)nType;
				if (aType != AyaType.Part) { return rVal; }

				long nId = 0;
				// A non-numeric id such as "abc" in the first position returns only the null
				// filter. The parsed number is used only for this check and the zero test.
				if (!long.TryParse(d[0], out nId)) { return rVal; }
				// Zero means no part and returns only the null filter; any other value, negative
				// included, goes on to the part filter.
				if (nId == 0) { return rVal; }

				//DEFAULT FILTER FOR THIS LIST
				if (aType == AyaType.Part)
				{
					//only those items that use this part in a part record
					DataListFilterOption partRecordsOpts = new DataListFilterOption { Column = "metapart" };
					// The value is the trimmed text d[0] rather than nId, so an id written as
					// "042" passes the long parse as 42 but is sent as "042".
					partRecordsOpts.Items.Add(new DataListColumnFilter
					{
						value = d[0],//nId string as above in check
						op = "="
					});
					// The list now holds two filters. For criteria "42" plus Part's type number,
					// they are metawoitempartid != *NULL* and metapart = 42.
					rVal.Add(partRecordsOpts);
				}
			}
			// Never null. It holds one filter on every path that returns early and two when a
			// nonzero part id with the Part type was given.
			return rVal;
		}
	}
}
