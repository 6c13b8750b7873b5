/*
 * Configures a searchable list of quote items, one row per item of each quote. The constructor
 * sets, in properties inherited from DataListProcessingBase, a SQL FROM clause that left-joins
 * quotes to their status, customer, head office, project, preparer, contract, items and item
 * status and priority tables. It also sets the access roles, the default columns and sort, and the
 * field definitions that map each field key to SQL id, value and colour columns.
 * DataListInternalCriteria adds a fixed not-null filter on the quote item id meta field, which
 * drops the item-less rows the left join produces for quotes without items. Field keys are the
 * glue: the default columns, the default sort and the internal filter all name fields only by the
 * FieldKey given in a definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    /// <summary>
    /// Besides the base class this implements IDataListInternalCriteria, so in addition to the
    /// constructor's configuration it supplies DataListInternalCriteria, a filter fixed in code and
    /// added to whatever the client asks for.
    /// </summary>
    internal class QuoteItemDataList : DataListProcessingBase, IDataListInternalCriteria
    {

        /// <summary>
        /// Does all configuration in one pass: FROM clause, access roles, default columns and sort,
        /// then the field definitions in the order they are added. Every key in DefaultColumns and
        /// DefaultSortBy, and the Column of the internal filter, must equal the FieldKey of a
        /// definition added here. Renaming a FieldKey therefore means updating those references
        /// too.
        /// </summary>
        public QuoteItemDataList(long translationId)
        {
            // Set first because the role lookup below reads DefaultListAType. Moving this line
            // after it would look up roles for whatever value the property held before. Access to
            // this list is therefore decided by Quote roles, not by a role set of its own for
            // quote items.
            DefaultListAType = AyaType.Quote;
            // Every join is a left join, so a quote row survives when it lacks a status, customer,
            // project, preparer or contract; the matching columns are then null. Head office is
            // reached through the customer, so it is null whenever the customer is. Because
            // aquoteitem is joined one-to-many, a quote with three items yields three rows. A
            // quote with no items yields one row whose aquoteitem, item status and item priority
            // columns are all null, and the internal criteria at the end removes that kind of row.
            SQLFrom = @"from aquote 
left join aquotestatus on (aquote.laststatusid = aquotestatus.id) 
left join acustomer on (aquote.customerid = acustomer.id) 
left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) 
left join aproject on (aquote.projectid = aproject.id) 
left join auser on (aquote.preparedbyid = auser.id) 
left join acontract on (aquote.contractid = acontract.id)
left join aquoteitem on aquote.id=aquoteitem.quoteid 
left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) 
left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) ";
            // The role set is keyed on DefaultListAType, here Quote. The next line ORs two of its
            // flag values into the single AllowedRoles value.
            var roleset = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleset.ReadFullRecord | roleset.Change;//have to be at least able to read full record to search on this... or at least be able to change

            // Each name here is a FieldKey defined below. The sort that follows orders by
            // QuoteSerialNumber descending ("-") and then by WorkOrderItemSequence ascending
            // ("+"). For example, with quote 12 holding items of sequence 1 and 2 and quote 11
            // holding one item of sequence 1, rows come out as 12/1, 12/2, 11/1.
            DefaultColumns = new List<string> { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemWorkOrderStatusID", "WorkOrderItemPriorityID", "Customer", "QuoteQuoteRequestDate" };

            //default sort by QuoteSerialNumber so that items are sorted under their own quotes
            DefaultSortBy = new Dictionary<string, string>(){
                { "QuoteSerialNumber", "-" },
                { "WorkOrderItemSequence", "+" }
                };

            //////////
            //Fields supported by this list with translation keys
            FieldDefinitions = new List<DataListFieldDefinition>();

            // Uses the item notes as the summary text. It is the only definition in this list with
            // IsRowId set. Its id column, aquoteitem.id, is also the value of the metaquoteitemid
            // meta field, so both refer to the same item. AType QuoteItem pairs that id with the
            // quote item type, while the quote-level fields further down pair with Quote, Customer
            // and other types.
            FieldDefinitions.Add(new DataListFieldDefinition{
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.QuoteItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.notes",
                IsRowId = true
            });
            // TKey is the generic "Sequence" while the FieldKey keeps the WorkOrderItem prefix.
            // DefaultColumns and DefaultSortBy refer to this field by FieldKey, so it is the
            // FieldKey that has to stay stable.
            FieldDefinitions.Add(new DataListFieldDefinition{
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.QuoteItem,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.sequence"

            });
            // Plain value fields such as this one set no AType and no id column, so they carry
            // only the column value. The summary and sequence fields above differ in that they
            // also name aquoteitem.id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitem.technotes"
            });
            // Tags of the item itself, from aquoteitem.tags. The quote's own tags are a separate
            // field, read from aquote.tags under the key workordertags, so the two tag sets stay
            // in distinct columns.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aquoteitem.tags"
            });
            // Quote items use the work order item status table, so AType is WorkOrderItemStatus and
            // the colour comes from aworkorderitemstatus. The id column is on aquoteitem, so
            // filtering by id works even when the status join finds no row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aquoteitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name"
            });
            // Built the same way as the item status field above it. The id comes from
            // aquoteitem.workorderitempriorityid, while name and colour come from the left-joined
            // aworkorderitempriority table. An item whose priority id finds no matching row still
            // has an id, but its name and colour are null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aquoteitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name"
            });
            // Item-level request date from aquoteitem.requestdate. It is distinct from the quote's
            // own request date under QuoteQuoteRequestDate, which is the date column shown by
            // default.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aquoteitem.requestdate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aquoteitem.warrantyservice"
            });
            // Item custom fields 1 to 16 all read the same column, aquoteitem.customfields. Only
            // the FieldKey, workorderitemcustom1 through workorderitemcustom16, separates them.
            // None of the sixteen can be filtered or sorted, and each sets TKeySection to
            // WorkOrderItem, which the quote-level custom fields further down do not set.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom1",
                FieldKey = "workorderitemcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            // These FieldKeys are lowercase while the TKeys keep capitals, so any reference to one
            // of these fields must use the exact lowercase FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom2",
                FieldKey = "workorderitemcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom3",
                FieldKey = "workorderitemcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom4",
                FieldKey = "workorderitemcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom5",
                FieldKey = "workorderitemcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom6",
                FieldKey = "workorderitemcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom7",
                FieldKey = "workorderitemcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom8",
                FieldKey = "workorderitemcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom9",
                FieldKey = "workorderitemcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom10",
                FieldKey = "workorderitemcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom11",
                FieldKey = "workorderitemcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom12",
                FieldKey = "workorderitemcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom13",
                FieldKey = "workorderitemcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom14",
                FieldKey = "workorderitemcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom15",
                FieldKey = "workorderitemcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom16",
                FieldKey = "workorderitemcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });

            // Meta field over aquoteitem.id with no TKey. DataListInternalCriteria filters on this
            // FieldKey, so renaming it, or pointing it at another column, changes which rows that
            // filter removes. On a quote with no items, the left join leaves this column null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metaquoteitemid",
                UiFieldDataType = UiFieldDataType.Guid,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.id",
                IsMeta = true
            });

            //////////
            //Quote related fields

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteSerialNumber",
                FieldKey = "QuoteSerialNumber",
                AType = AyaType.Quote,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aquote.id",
                SqlValueColumnName = "aquote.serial"
            });
            // Customer id and name both come from the left-joined acustomer table, so a quote
            // without a customer gives nulls for both. The metacustomer meta field near the end
            // reads the same acustomer.id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });
            // Reached through two joins, quote to customer and then customer to head office, so it
            // is null when either link is missing. The FieldKey is workorderheadoffice while the
            // TKey is HeadOffice.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });
			// The id is taken from aquote.preparedbyid rather than auser.id, the same choice as
			// the item status field. The quote's own column keeps the id even if the auser join
			// finds no row, while the name comes only from auser.
			FieldDefinitions.Add(new DataListFieldDefinition
			{
				TKey = "QuotePreparedByID",
				FieldKey = "QuotePreparedByID",
				UiFieldDataType = UiFieldDataType.Text,
				AType = AyaType.User,
				SqlIdColumnName = "aquote.preparedbyid",
                SqlValueColumnName = "auser.name"
			});			
            // Shows the quote's current status through aquote.laststatusid. As with the other
            // coloured fields, the id comes from the quote row while the name and colour come from
            // the joined aquotestatus table.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteQuoteStatusType",
                FieldKey = "QuoteQuoteStatusType",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.QuoteStatus,
                SqlIdColumnName = "aquote.laststatusid",
                SqlColorColumnName = "aquotestatus.color",
                SqlValueColumnName = "aquotestatus.name"
            });
            // Quote-level notes, under the WorkOrderSummary translation key and the FieldKey
            // workordernotes. This is separate from the WorkOrderItemSummary field, which shows
            // the item notes.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.notes"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aquote.tags"
            });
            // Project and Contract both read their id and name from left-joined tables, so a quote
            // without one shows nulls. The metaproject meta field at the end repeats aproject.id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });


            // The reference numbers and the contact name are plain text columns on the quote row
            // itself, so they need no join.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.internalreferencenumber"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customerreferencenumber"
            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customercontactname"
            });

            // This quote request date is the date column listed in DefaultColumns. The
            // valid-until, submitted and approved dates that follow can be chosen but are not
            // shown by default.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteQuoteRequestDate",
                FieldKey = "QuoteQuoteRequestDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aquote.requested"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteValidUntilDate",
                FieldKey = "QuoteValidUntilDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aquote.validuntil"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteDateSubmitted",
                FieldKey = "QuoteDateSubmitted",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aquote.submitted"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteDateApproved",
                FieldKey = "QuoteDateApproved",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aquote.approved"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "QuoteIntroduction",
                FieldKey = "QuoteIntroduction",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.introduction"
            });
            // Boolean column read directly from the quote row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aquote.onsite"
            });
            // Postal address fields (aquote.post*) come first, then a second set for the delivery
            // address. Their FieldKeys use a workorder prefix even though every column is on
            // aquote.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postaddress"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcity"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postregion"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcountry"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcode"
            });
            // Start of the delivery address set. Its TKeys drop the "Postal" part used by the
            // postal set above, and its columns drop the "post" prefix.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.address"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.city"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.region"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.country"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.addresspostal"
            });
            // Latitude and longitude use the Coordinate type and read columns on the quote row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Coordinate,
                SqlValueColumnName = "aquote.latitude"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Coordinate,
                SqlValueColumnName = "aquote.longitude"
            });

            // Quote-level custom fields 1 to 16 mirror the item ones above but read
            // aquote.customfields and set no TKeySection. Again only the FieldKey tells them
            // apart, and none of them is filterable or sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom1",
                FieldKey = "workordercustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom2",
                FieldKey = "workordercustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom3",
                FieldKey = "workordercustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom4",
                FieldKey = "workordercustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom5",
                FieldKey = "workordercustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom6",
                FieldKey = "workordercustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom7",
                FieldKey = "workordercustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom8",
                FieldKey = "workordercustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom9",
                FieldKey = "workordercustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom10",
                FieldKey = "workordercustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom11",
                FieldKey = "workordercustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom12",
                FieldKey = "workordercustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom13",
                FieldKey = "workordercustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom14",
                FieldKey = "workordercustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom15",
                FieldKey = "workordercustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom16",
                FieldKey = "workordercustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields",
            });

            // Meta fields exposing the customer and project ids. Like metaquoteitemid they have no
            // TKey and are marked IsMeta, and when a quote has no customer or project the left
            // joins leave them null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metacustomer",
                UiFieldDataType = UiFieldDataType.Guid,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.id",
                IsMeta = true
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metaproject",
                UiFieldDataType = UiFieldDataType.Guid,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.id",
                IsMeta = true
            });
        }

        /// <summary>
        /// Returns the same one-filter list whatever user id, roles or client criteria are passed
        /// in. The filter keeps only rows where the metaquoteitemid field has a value.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on each call, so a caller that adds to or changes the result
            // does not affect later calls.
            var internalCriteria = new List<DataListFilterOption>();

            // Column must equal the FieldKey of the meta definition over aquoteitem.id. If the two
            // differ, the filter names no field defined in this list.
            var filter = new DataListFilterOption { Column = "metaquoteitemid" };
            // Because aquoteitem is left-joined, a quote with no items appears as one row with a
            // null item id, and this condition drops that row so the list holds items only. A
            // quote with two items keeps both of its rows.
            filter.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });//Is not null

            // Only one filter is added, and its Items list holds a single condition.
            internalCriteria.Add(filter);
            return internalCriteria;
        }
    }
}
