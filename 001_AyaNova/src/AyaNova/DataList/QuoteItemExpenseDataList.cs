/*
 * Builds a data list with one row per expense line on a quote item, with columns from the expense,
 * its quote item and the owning quote. The constructor fills inherited settings in this order: the
 * FROM clause with its joins, the roles allowed to use the list, the default columns and sort, and
 * the field definitions. Each field definition maps a FieldKey to SQL value, id and color columns.
 * DataListInternalCriteria then adds a fixed filter on the expense id meta column, which is aimed
 * at rows where no expense exists. Every column name used in a field definition must match a table
 * alias declared in SQLFrom, so the two must be changed together.
 */
using AyaNova.Biz;
using AyaNova.Models;


namespace AyaNova.DataList
{
    /// <summary>
    /// The base class holds the settings this constructor assigns. The interface adds the criteria
    /// method at the end of the class, whose filter is combined with whatever the client asks for.
    /// </summary>
    internal class QuoteItemExpenseDataList : DataListProcessingBase, IDataListInternalCriteria
    {


        /// <summary>
        /// The constructor only assigns configuration values and runs no query. The order of the
        /// FieldDefinitions entries sets the order in which the definitions are stored.
        /// </summary>
        public QuoteItemExpenseDataList(long translationId)
        {


            // Roles are read for the Quote type here, not for the expense type. The role set used
            // just below is looked up by this value, so it must be assigned first.
            DefaultListAType = AyaType.Quote;
            // Each join is a left join that starts from aquote. A quote with no items, or an item
            // with no expenses, still produces a row whose expense columns are null. The user
            // table is joined twice under different aliases: aprepuser for the quote preparer and
            // auser for the expense user. That lets the two names sit side by side in one row. The
            // tax code is joined through the expense's chargetaxcodeid, so a missing tax code
            // yields a null name.
            SQLFrom = "from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) left join aquoteitemexpense on aquoteitem.id=aquoteitemexpense.quoteitemid left join auser on (aquoteitemexpense.userid=auser.id) left join ataxcode on (aquoteitemexpense.chargetaxcodeid=ataxcode.id) ";

            //ACTUAL BIZ TYPE based roles
            //NEEDED by below function for filtering
            BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
            // The flags from the two role sets are OR-ed together, so the mask covers roles that
            // can read the full record as well as roles that can change it.
            AllowedRoles = brs.ReadFullRecord | brs.Change;


            // These strings are FieldKey values, not TKey values. Each one must match the FieldKey
            // of some definition below, or the column has no definition to draw from. For example,
            // WorkOrderItemSequence matches the definition whose TKey is Sequence.
            DefaultColumns = new System.Collections.Generic.List<string>() { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "QuoteQuoteRequestDate", "WorkOrderItemExpenseName", "WorkOrderItemExpenseChargeAmount", "WorkOrderItemExpenseUserID" };
            // The dictionary's insertion order lists the quote serial first and the item sequence
            // second. With the '-' and '+' markers, a quote with serial 12 comes before one with
            // serial 11, and within one quote the items run 1, 2, 3.
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>() { { "QuoteSerialNumber", "-" }, { "WorkOrderItemSequence", "+" } };




            // This replaces any list set earlier with a new empty one. Each Add below appends one
            // column definition.
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();



            //PK (needs full alias)
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseName", FieldKey = "WorkOrderItemExpenseName", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemExpense, SqlIdColumnName = "aquoteitemexpense.id", SqlValueColumnName = "aquoteitemexpense.name", IsRowId = true });

            // The currency fields all use the expense id as their id column, so each cell is tied
            // to the expense row rather than to a separate record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTotalCost", FieldKey = "WorkOrderItemExpenseTotalCost", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "aquoteitemexpense.id", SqlValueColumnName = "aquoteitemexpense.totalcost" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTaxPaid", FieldKey = "WorkOrderItemExpenseTaxPaid", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "aquoteitemexpense.id", SqlValueColumnName = "aquoteitemexpense.taxpaid" });
            // ChargeAmount is one of the default columns. TotalCost and TaxPaid use the same
            // pattern but are not shown by default.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeAmount", FieldKey = "WorkOrderItemExpenseChargeAmount", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "aquoteitemexpense.id", SqlValueColumnName = "aquoteitemexpense.chargeamount" });
            // The value comes from the auser alias, which is joined on the expense's userid. It is
            // not the quote preparer, which comes from aprepuser. The id column is the expense's
            // user id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseUserID", FieldKey = "WorkOrderItemExpenseUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aquoteitemexpense.userid", SqlValueColumnName = "auser.name" });
            // The boolean fields have no AType and no id column, so they are plain values with no
            // linked record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeToCustomer", FieldKey = "WorkOrderItemExpenseChargeToCustomer", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquoteitemexpense.chargetocustomer" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseReimburseUser", FieldKey = "WorkOrderItemExpenseReimburseUser", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquoteitemexpense.reimburseuser" });
            // The tax code name comes from the ataxcode join. When the expense has no
            // chargetaxcodeid, the left join leaves both the id and the name null.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeTaxCodeID", FieldKey = "WorkOrderItemExpenseChargeTaxCodeID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "aquoteitemexpense.chargetaxcodeid", SqlValueColumnName = "ataxcode.name" });
            //META fields
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitemexpenseid", UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aquoteitemexpense.id", SqlValueColumnName = "aquoteitemexpense.id", IsMeta = true });

            // From here on, the fields come from aquoteitem, one level above the expense. Because
            // of the join, the same item values repeat on every expense row of that item. For
            // example, an item with three expenses shows its notes on three rows.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.notes" });
            // The TKey (Sequence) differs from the FieldKey (WorkOrderItemSequence). The default
            // column and sort lists use the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.LongInteger, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.sequence" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquoteitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.TagList, SqlValueColumnName = "aquoteitem.tags" });
            // Status and priority also carry a color column taken from their joined lookup tables.
            // The id column still reads the foreign key on aquoteitem.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aquoteitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aquoteitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aquoteitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquoteitem.warrantyservice" });

            // All sixteen item custom fields read the same aquoteitem.customfields column; only
            // the FieldKey number sets them apart. They are marked neither filterable nor
            // sortable, and they carry the WorkOrderItem TKeySection, which the quote-level custom
            // fields further down do not set.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });

            // This meta field exposes the quote item id in integer form, next to the expense id
            // meta field above. The two keep item and expense identity separate on each row.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaquoteitemid", UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.id", IsMeta = true });


            // The serial is a long integer tied to aquote.id. It is the first key of the default
            // sort and the first default column.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteSerialNumber", FieldKey = "QuoteSerialNumber", AType = AyaType.Quote, UiFieldDataType = UiFieldDataType.LongInteger, SqlIdColumnName = "aquote.id", SqlValueColumnName = "aquote.serial" });
            // The Customer field takes its id from acustomer.id on the joined table rather than
            // from aquote.customerid. If the customer join finds no match, both the id and the
            // name are null.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The head office is reached through the customer's headofficeid, two joins away from
            // the quote. A quote with no customer, or a customer with no head office, gives null
            // here. Its FieldKey is workorderheadoffice while its TKey is HeadOffice.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // The value is read through the aprepuser alias, so it shows the quote preparer and
            // not the expense user. The id column is aquote.preparedbyid.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuotePreparedByID", FieldKey = "QuotePreparedByID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aquote.preparedbyid", SqlValueColumnName = "aprepuser.name" });
            // The quote status comes from the quote's laststatusid, joined to aquotestatus for its
            // name and its color.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteStatusType", FieldKey = "QuoteQuoteStatusType", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.QuoteStatus, SqlIdColumnName = "aquote.laststatusid", SqlColorColumnName = "aquotestatus.color", SqlValueColumnName = "aquotestatus.name" });
            // From here on, several keys use work order names but read columns of aquote. For
            // example, this one reads aquote.notes. The FieldKey, not the name, sets which column
            // is read.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.TagList, SqlValueColumnName = "aquote.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customercontactname" });
            // The four quote date fields (requested, valid until, submitted and approved) are
            // DateTime fields that read aquote directly and have no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteQuoteRequestDate", FieldKey = "QuoteQuoteRequestDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aquote.requested" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteValidUntilDate", FieldKey = "QuoteValidUntilDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aquote.validuntil" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateSubmitted", FieldKey = "QuoteDateSubmitted", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aquote.submitted" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteDateApproved", FieldKey = "QuoteDateApproved", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aquote.approved" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "QuoteIntroduction", FieldKey = "QuoteIntroduction", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.introduction" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aquote.onsite" });
            // The postal address fields read the aquote.post* columns. They are separate from the
            // delivery address fields that follow, which read the columns without that prefix.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcode" });
            // The delivery address fields reuse Address translation keys with workorder-prefixed
            // FieldKeys, all read from aquote.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.address" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.city" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.region" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.country" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.addresspostal" });
            // Latitude and longitude are typed Decimal, unlike the other address parts, which are
            // Text.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.longitude" });

            // The sixteen quote-level custom fields share aquote.customfields in the same way as
            // the item ones above. They set no TKeySection and differ only in their FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable=false, IsSortable=false, SqlValueColumnName = "aquote.customfields" });


        }//eoc

        //IDataListInternalCriteria
        public System.Collections.Generic.List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on every call. Its contents depend neither on the user, nor on
            // the roles, nor on clientCriteria.
            System.Collections.Generic.List<DataListFilterOption> returnValue = new System.Collections.Generic.List<DataListFilterOption>();
            // The filter targets the meta column defined on aquoteitemexpense.id. That column is
            // null for rows that the left joins produced without an expense.
            DataListFilterOption non_deleted = new DataListFilterOption() { Column = "metawoitemexpenseid" };
            // The "*NULL*" marker together with the "!=" operator applies the filter to that null
            // expense id. This is meant to keep quotes and items that have no expense lines out of
            // the list.
            non_deleted.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });
            returnValue.Add(non_deleted);
            // The list always holds exactly this one filter option.
            return returnValue;
        }



    }//eoc
}//eons
