/*
 * Describes a list of outside-service records attached to quote items, built on
 * DataListProcessingBase. The constructor fills the inherited settings. These are the list's
 * object type and a SQL FROM clause that joins each quote to its items, each item to its outside
 * services, and several lookup tables. They also include the roles allowed to see the list, the
 * default columns and sort, and one field definition per selectable column. Every table alias
 * named in a field's SQL column must come from that FROM clause. All the joins are left joins, so
 * quotes and items with no outside service still produce rows, and DataListInternalCriteria adds a
 * fixed filter on the outside-service id that drops them.
 */
namespace AyaNova.DataList
{
    /// <summary>
    /// Besides inheriting DataListProcessingBase, it implements IDataListInternalCriteria, so it
    /// supplies a criterion of its own next to the settings filled in by the constructor.
    /// </summary>
    internal class QuoteItemOutsideServiceDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Every setting is a fixed string, list or enum member, so each instance ends up with the
        /// same configuration, and nothing here touches the database.
        /// </summary>
        public QuoteItemOutsideServiceDataList(long translationId)
        {
            // This must be assigned before the role lookup a few statements down, which reads
            // DefaultListAType to choose the role set. The Quote type is used here even though
            // each row is an outside-service record.
            DefaultListAType = Biz.AyaType.Quote;



            // Joins run outward from aquote to its status, customer and head office, project,
            // preparing user (alias aprepuser) and contract. Next comes aquoteitem by quoteid,
            // with its item status and priority, then aquoteitemoutsideservice by quoteitemid,
            // with its unit, two vendors and tax code. Aliases vendto and vendvia are needed
            // because avendor is joined twice. Each outside service gives one row that repeats its
            // quote and item columns, and an item with no outside service gives one row with
            // nulls. Renaming an alias means updating every field definition that names it.
            SQLFrom = "from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) left join aquoteitemoutsideservice on aquoteitem.id=aquoteitemoutsideservice.quoteitemid left join aunit on (aquoteitemoutsideservice.unitid=aunit.id) left join avendor as vendto on (aquoteitemoutsideservice.vendorsenttoid=vendto.id) left join avendor as vendvia on (aquoteitemoutsideservice.vendorsentviaid=vendvia.id) left join ataxcode on (aquoteitemoutsideservice.taxcodeid=ataxcode.id) ";

            // GetRoleSet is called with the quote type chosen above, so changing DefaultListAType
            // also changes which roles this list allows.
            var ro = Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The full-read set and the change set are combined with bitwise OR into one flags
            // value.
            AllowedRoles = ro.ReadFullRecord | ro.Change;

            // All ten entries match a FieldKey defined below. A key here with no matching
            // definition would name a column this list cannot supply.
            DefaultColumns = new System.Collections.Generic.List<string>() { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "QuoteQuoteRequestDate", "WorkOrderItemOutsideServiceUnit", "WorkOrderItemOutsideServiceVendorSentToID", "WorkOrderItemOutsideServiceDateSent", "WorkOrderItemOutsideServiceDateETA", "WorkOrderItemOutsideServiceDateReturned" };
            // Every key is also a FieldKey below. The serial number carries "-" while item
            // sequence and sent date carry "+", so the serial sorts in the opposite direction from
            // the other two.
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>() { { "QuoteSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemOutsideServiceDateSent", "+" } };



            // The definitions come in groups: outside-service columns, then quote item columns
            // with sixteen item custom fields, then quote columns with sixteen quote custom
            // fields. A definition with AType and SqlIdColumnName pairs a shown value with the id
            // of a record of that type. One with only SqlValueColumnName is a plain value.
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            // This is the only definition marked IsRowId. Its id column is
            // aquoteitemoutsideservice.id and its AType is QuoteItemOutsideService, so each row is
            // tied to its outside-service record. The text shown is the joined unit's serial,
            // which is null when the service has no matching unit.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Unit",
                FieldKey = "WorkOrderItemOutsideServiceUnit",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.QuoteItemOutsideService,
                SqlIdColumnName = "aquoteitemoutsideservice.id",
                SqlValueColumnName = "aunit.serial",
                IsRowId = true
            });
            // The vendor name is read through the vendto alias, while the id comes from the
            // outside-service row itself. The id therefore has a value even when no vendor row
            // matches the join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceVendorSentToID",
                FieldKey = "WorkOrderItemOutsideServiceVendorSentToID",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.Vendor,
                SqlIdColumnName = "aquoteitemoutsideservice.vendorsenttoid",
                SqlValueColumnName = "vendto.name"
            });
            // This follows the sent-to vendor pattern but goes through the vendvia alias. Both
            // aliases point at avendor, so swapping them here would swap what the two columns
            // show.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceVendorSentViaID",
                FieldKey = "WorkOrderItemOutsideServiceVendorSentViaID",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.Vendor,
                SqlIdColumnName = "aquoteitemoutsideservice.vendorsentviaid",
                SqlValueColumnName = "vendvia.name"
            });
            // This is a plain text value with no AType or id column, as are the tracking number,
            // the three dates and the notes that follow.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceRMANumber",
                FieldKey = "WorkOrderItemOutsideServiceRMANumber",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitemoutsideservice.rmanumber"
            });
            // The tracking number is read straight from the outside-service row, so it is null on
            // rows that the left join filled for items without outside services.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceTrackingNumber",
                FieldKey = "WorkOrderItemOutsideServiceTrackingNumber",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitemoutsideservice.trackingnumber"
            });
            // This is a DateTime column that also appears in DefaultColumns and DefaultSortBy, so
            // renaming its FieldKey must be mirrored in both.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceDateSent",
                FieldKey = "WorkOrderItemOutsideServiceDateSent",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquoteitemoutsideservice.SentDate"
            });
            // The ETA and returned dates follow the same pattern, and both are default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceDateETA",
                FieldKey = "WorkOrderItemOutsideServiceDateETA",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquoteitemoutsideservice.etadate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceDateReturned",
                FieldKey = "WorkOrderItemOutsideServiceDateReturned",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquoteitemoutsideservice.returndate"
            });
            // The outside service's notes are kept apart from the item's notes, which appear below
            // as WorkOrderItemSummary.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemOutsideServiceNotes",
                FieldKey = "WorkOrderItemOutsideServiceNotes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitemoutsideservice.notes"
            });
            // The TKey is "Tax" while the FieldKey is WorkOrderItemOutsideServiceTaxCode. The
            // shown value is the joined tax code's name, and the id is taxcodeid from the
            // outside-service row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tax",
                FieldKey = "WorkOrderItemOutsideServiceTaxCode",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.TaxCode,
                SqlIdColumnName = "aquoteitemoutsideservice.taxcodeid",
                SqlValueColumnName = "ataxcode.name"
            });
            // This hidden id column is marked IsMeta, and both its id and value are the
            // outside-service id. DataListInternalCriteria filters on this exact FieldKey, so the
            // two must stay in step. The value is null on rows where the left join found no
            // outside service.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metawoitemoutsideserviceid",
                UiFieldDataType = Biz.UiFieldDataType.InternalId,
                SqlIdColumnName = "aquoteitemoutsideservice.id",
                SqlValueColumnName = "aquoteitemoutsideservice.id",
                IsMeta = true
            });
            // This shows the quote item's notes, keyed to aquoteitem.id with AType QuoteItem. It
            // repeats on every row that comes from an outside service of the same item.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = Biz.AyaType.QuoteItem,
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.notes"
            });
            // This is the item's integer sequence, also keyed to the item id. It is the middle key
            // of the default sort.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = Biz.AyaType.QuoteItem,
                UiFieldDataType = Biz.UiFieldDataType.Integer,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.sequence"
            });
            // The item's tech notes are plain text with no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitem.technotes"
            });
            // These are the quote item's tags, typed Tags. The quote's own tags appear later under
            // workordertags, read from aquote.tags.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = Biz.UiFieldDataType.Tags,
                SqlValueColumnName = "aquoteitem.tags"
            });
            // Status and priority add SqlColorColumnName from the joined lookup table alongside
            // the name. Their ids are read from aquoteitem, so they are null when the item's
            // status or priority id is null.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aquoteitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name"
            });
            // This uses the same shape as the item status, pointing at the aworkorderitempriority
            // join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aquoteitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name"
            });
            // This is the item's own request date, separate from QuoteQuoteRequestDate, which
            // reads aquote.requested.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquoteitem.requestdate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = Biz.UiFieldDataType.Bool, //boolean
                SqlValueColumnName = "aquoteitem.warrantyservice"
            });
            // This is the first of sixteen item-level custom fields. All of them read the same
            // aquoteitem.customfields column and differ only in TKey and FieldKey
            // (workorderitemcustom1 through 16). None is filterable or sortable. Each carries
            // TKeySection "WorkOrderItem", which the quote-level custom fields further down leave
            // unset.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom1",
                FieldKey = "workorderitemcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom2",
                FieldKey = "workorderitemcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom3",
                FieldKey = "workorderitemcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom4",
                FieldKey = "workorderitemcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom5",
                FieldKey = "workorderitemcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom6",
                FieldKey = "workorderitemcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom7",
                FieldKey = "workorderitemcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom8",
                FieldKey = "workorderitemcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom9",
                FieldKey = "workorderitemcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom10",
                FieldKey = "workorderitemcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom11",
                FieldKey = "workorderitemcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom12",
                FieldKey = "workorderitemcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom13",
                FieldKey = "workorderitemcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom14",
                FieldKey = "workorderitemcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom15",
                FieldKey = "workorderitemcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom16",
                FieldKey = "workorderitemcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });
            // This hidden id of the quote item is marked IsMeta like the outside-service id, but
            // nothing in this file filters or sorts on it.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metaquoteitemid",
                UiFieldDataType = Biz.UiFieldDataType.InternalId,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.id",
                IsMeta = true
            });
            // The quote's integer serial is keyed to aquote.id with AType Quote. It is the first
            // default column and the first key of the default sort.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteSerialNumber",
                FieldKey = "QuoteSerialNumber",
                AType = Biz.AyaType.Quote,
                UiFieldDataType = Biz.UiFieldDataType.Integer,
                SqlIdColumnName = "aquote.id",
                SqlValueColumnName = "aquote.serial"
            });
            // The customer's name and id come from the acustomer join, so both are null for a
            // quote with no customer.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });
            // The head office is reached only through the customer's headofficeid, so it is null
            // whenever the quote has no customer or the customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });
            // This uses the aprepuser alias for auser and reads the id from aquote.preparedbyid
            // rather than from the joined user row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuotePreparedByID",
                FieldKey = "QuotePreparedByID",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.User,
                SqlIdColumnName = "aquote.preparedbyid",
                SqlValueColumnName = "aprepuser.name"
            });
            // The quote's status comes from laststatusid joined to aquotestatus, which gives a
            // name, a color and an id.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteQuoteStatusType",
                FieldKey = "QuoteQuoteStatusType",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.QuoteStatus,
                SqlIdColumnName = "aquote.laststatusid",
                SqlColorColumnName = "aquotestatus.color",
                SqlValueColumnName = "aquotestatus.name"
            });
            // This and several later FieldKeys begin with workorder although they read aquote
            // columns. The key is only an identifier, and the SqlValueColumnName decides what is
            // read.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.notes"
            });
            // The quote-level tags are typed Tags like the item tags, but under a different
            // FieldKey so the two can be chosen separately.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = Biz.UiFieldDataType.Tags,
                SqlValueColumnName = "aquote.tags"
            });
            // The project comes from the left join on aquote.projectid, so its name and id are
            // null for quotes without a project.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = Biz.UiFieldDataType.Text,  //4==text, for ID must match the name of mapped enum
                AType = Biz.AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });
            // The contract follows the same left-join pattern through aquote.contractid.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                AType = Biz.AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });
            // The reference numbers and the contact name that follow are plain text columns on
            // aquote with no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.internalreferencenumber"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customerreferencenumber"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customercontactname"
            });
            // This is read from aquote.requested and is one of the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteQuoteRequestDate",
                FieldKey = "QuoteQuoteRequestDate",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.requested"
            });
            // The valid-until, submitted and approved dates are each a DateTime read straight from
            // aquote, and none of them is a default column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteValidUntilDate",
                FieldKey = "QuoteValidUntilDate",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.validuntil"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteDateSubmitted",
                FieldKey = "QuoteDateSubmitted",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.submitted"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteDateApproved",
                FieldKey = "QuoteDateApproved",
                UiFieldDataType = Biz.UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.approved"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteIntroduction",
                FieldKey = "QuoteIntroduction",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.introduction"
            });
            // This quote-level flag is typed Bool, like the item-level WarrantyService field.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = Biz.UiFieldDataType.Bool, //boolean
                SqlValueColumnName = "aquote.onsite"
            });
            // This starts the postal address group of five text fields from aquote's post columns.
            // A second group of five follows from its plain address columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postaddress"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcity"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postregion"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcountry"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcode"
            });
            // The physical address group reads aquote.address, city, region, country and
            // addresspostal, mirroring the postal group above.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.address"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.city"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.region"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.country"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "aquote.addresspostal"
            });
            // Latitude and longitude use UiFieldDataType.Decimal, unlike the text address parts
            // around them.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = Biz.UiFieldDataType.Decimal,
                SqlValueColumnName = "aquote.latitude"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = Biz.UiFieldDataType.Decimal,
                SqlValueColumnName = "aquote.longitude"
            });
            // This is the first of sixteen quote-level custom fields. All of them read
            // aquote.customfields, none is filterable or sortable, and unlike the item-level ones
            // they set no TKeySection.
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
        }

        /// <summary>
        /// Builds the same single criterion on every call, whatever user, roles or client criteria
        /// are passed, so rows without an outside service never reach the list.
        /// </summary>
        public System.Collections.Generic.List<Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on each call, so a caller that adds to the result does not
            // change what the next caller gets.
            var crit = new System.Collections.Generic.List<Models.DataListFilterOption>();
            //OUTSIDE SERVICES MUST HAVE AN OUTSIDE SERVICE ITEM
            var outsideServiceExistsCriteria = new Models.DataListFilterOption() { Column = "metawoitemoutsideserviceid" };
            // The "!=" op against the "*NULL*" token keeps rows whose metawoitemoutsideserviceid
            // has a value. For example, take a quote with items A and B, where A has two outside
            // services and B has none. The joins give three rows: A's two rows pass, and B's row,
            // whose outside-service id is null from the left join, is dropped.
            outsideServiceExistsCriteria.Items.Add(new Models.DataListColumnFilter() { value = "*NULL*", op = "!=" });
            crit.Add(outsideServiceExistsCriteria);
            return crit;
        }
    }
}
