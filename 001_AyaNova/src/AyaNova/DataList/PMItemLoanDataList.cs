/*
 * Defines a read-only grid of loan records attached to preventive maintenance items, for listing,
 * sorting and filtering. The constructor sets up the SQL FROM clause that chains PM to item to
 * loan, the roles allowed to view the list, the default columns and sort, and one field definition
 * per column that the UI can show. Field keys set here are referenced by name elsewhere: the
 * default columns, the default sort and the meta columns used by DataListInternalCriteria.
 * DataListInternalCriteria adds server-side filters to every request. It always drops rows without
 * a loan and, when the client passes a loan unit reference, keeps only that unit's loans.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Biz;

namespace AyaNova.DataList
{
    /// <summary>
    /// Implementing IDataListInternalCriteria lets the list add its own filters, from
    /// DataListInternalCriteria below, on top of whatever the user picks.
    /// </summary>
    internal class PMItemLoanDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Builds the list definition in a set order: FROM clause, access roles, default view, then
        /// the field definitions that the FROM clause's table aliases must support.
        /// </summary>
        public PMItemLoanDataList(long translationId)
        {
            // The list is classed as a PM list, so the role set read just below comes from the PM
            // rules rather than from a loan-specific type.
            DefaultListAType = Biz.AyaType.PM;
            // Every join is a left join starting from apm. A PM with no items, or an item with no
            // loans, still yields a row whose apmitemloan columns are null, which is why the
            // internal criteria filters on the loan id. A PM with two items of three loans each
            // yields six rows. Head office is reached only through the customer, and tax code only
            // through the loan, so any field using those aliases depends on these joins staying.
            SQLFrom = $"from apm " +
            $"left join acustomer on (apm.customerid = acustomer.id) " +
            $"left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) " +
            $"left join aproject on (apm.projectid = aproject.id) " +
            $"left join acontract on (apm.contractid = acontract.id)" +
            $"left join apmitem on apm.id=apmitem.pmid " +
            $"left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) " +
            $"left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) " +
            $"left join apmitemloan on apmitem.id=apmitemloan.pmitemid " +
            $"left join aloanunit on (apmitemloan.loanunitid=aloanunit.id) left join ataxcode on (apmitemloan.taxcodeid=ataxcode.id) ";

            // Reuses the PM role set so that access to this loan list follows PM permissions.
            var roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The two role flag sets are OR-combined, so a user holding either full-read or change
            // rights for PM may open the list.
            AllowedRoles = roles.ReadFullRecord | roles.Change;
            // Each entry must match a FieldKey defined below, not a TKey; for example,
            // WorkOrderItemSequence is the key of the field whose TKey is Sequence.
            DefaultColumns = new List<string> { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemLoanUnit", "WorkOrderItemLoanOutDate", "WorkOrderItemLoanDueDate", "WorkOrderItemLoanReturnDate" };
            // Sorts by PM serial with the "-" marker first, then by item sequence and loan unit
            // name with "+", so loans group under their PM and item. Keys must be FieldKeys
            // present in FieldDefinitions.
            DefaultSortBy = new Dictionary<string, string> { { "PMSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemLoanUnit", "+" } };

            //NOTE: BE wicked careful when renaming
            //UI may be looking for a particular field name in certain places
            //so the first pass if renaming columns would be to search the UI for any references
            FieldDefinitions = new List<DataListFieldDefinition>();

            // This field is the row id, and its id column is apmitemloan.id, matching its AType.
            // Opening a row therefore identifies the individual loan record, while the display
            // name comes from the loan unit. Its FieldKey is also used in DefaultColumns and
            // DefaultSortBy.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanUnit", FieldKey = "WorkOrderItemLoanUnit", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.PMItemLoan, SqlIdColumnName = $"apmitemloan.id", SqlValueColumnName = $"aloanunit.name", IsRowId = true });
            // The rate is shown as an enum. EnumType is the trimmed name of the LoanUnitRateUnit
            // type, so renaming that enum changes the value the UI receives here.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanRate", FieldKey = "WorkOrderItemLoanRate", UiFieldDataType = UiFieldDataType.Enum, EnumType = Util.StringUtil.TrimTypeName(typeof(Biz.LoanUnitRateUnit).ToString()), SqlValueColumnName = $"apmitemloan.rate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanNotes", FieldKey = "WorkOrderItemLoanNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apmitemloan.notes" });
            // The out, due and return dates are date-only strings taken directly from the loan
            // row; a loan not yet returned has a null return date.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanOutDate", FieldKey = "WorkOrderItemLoanOutDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apmitemloan.outdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanDueDate", FieldKey = "WorkOrderItemLoanDueDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apmitemloan.duedate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanReturnDate", FieldKey = "WorkOrderItemLoanReturnDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apmitemloan.returndate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanQuantity", FieldKey = "WorkOrderItemLoanQuantity", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = $"apmitemloan.quantity" });
            // Shows the tax code name from the ataxcode join, while the id column keeps the loan's
            // taxcodeid so the value can link to the TaxCode record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemLoanTaxCodeID", FieldKey = "WorkOrderItemLoanTaxCodeID", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.TaxCode, SqlIdColumnName = $"apmitemloan.taxcodeid", SqlValueColumnName = $"ataxcode.name" });

            // A hidden meta column holding the loan id. DataListInternalCriteria filters on it by
            // the literal name metapmitemloanid, so renaming this key silently breaks the no-loan
            // filter.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapmitemloanid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = $"apmitemloan.id", SqlValueColumnName = $"apmitemloan.id", IsMeta = true });
            // A hidden meta column holding the loan unit id. It is the target of the loan unit
            // filter built in DataListInternalCriteria under the name metaloanunit.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metaloanunit", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = $"apmitemloan.loanunitid", SqlValueColumnName = $"apmitemloan.loanunitid", IsMeta = true });

            // Summary and sequence both use apmitem.id as their id and PMItem as their type, so
            // opening either one leads to the parent item rather than the loan.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = Biz.AyaType.PMItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = $"apmitem.id", SqlValueColumnName = "apmitem.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = Biz.AyaType.PMItem, UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = $"apmitem.id", SqlValueColumnName = $"apmitem.sequence" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apmitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.StringCsv, SqlValueColumnName = $"apmitem.tags" });
            // Status and priority each also take a color column from their lookup table, beside
            // the display name and the id used for linking.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.WorkOrderItemStatus, SqlIdColumnName = $"apmitem.workorderitemstatusid", SqlColorColumnName = $"aworkorderitemstatus.color", SqlValueColumnName = $"aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.WorkOrderItemPriority, SqlIdColumnName = $"apmitem.workorderitempriorityid", SqlColorColumnName = $"aworkorderitempriority.color", SqlValueColumnName = $"aworkorderitempriority.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apmitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = $"apmitem.warrantyservice" });
            // The sixteen item custom fields all read the same apmitem.customfields column and
            // differ only by FieldKey. They cannot be filtered or sorted, and TKeySection groups
            // their labels under WorkOrderItem.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apmitem.customfields", TKeySection = "WorkOrderItem" });
            // A hidden meta column holding the parent item id, alongside the loan and loan unit
            // ids above.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = $"apmitem.id", SqlValueColumnName = $"apmitem.id", IsMeta = true });

            // The PM serial links to the PM record through apm.id; it is also the first default
            // column and the first sort key.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMSerialNumber", FieldKey = "PMSerialNumber", AType = Biz.AyaType.PM, UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = $"apm.id", SqlValueColumnName = "apm.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apm.stopgeneratingdate" });
            // FieldKey pmactive differs from its shared TKey Active, which keeps the key distinct
            // within this list.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = $"apm.active" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apm.nextservicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.DatetimeOnlyString, SqlValueColumnName = $"apm.generatedate" });
            // Customer name and id come from the acustomer join, so rows whose PM has no customer
            // show nulls here.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.Customer, SqlIdColumnName = $"acustomer.id", SqlValueColumnName = $"acustomer.name" });
            // needed for permission checks
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.HeadOffice, SqlIdColumnName = $"aheadoffice.id", SqlValueColumnName = $"aheadoffice.name" });
            // The PM header fields from here on use workorder-style keys and labels while reading
            // apm columns. The UI may look them up by these keys, so the names stay as they are.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.StringCsv, SqlValueColumnName = $"apm.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.Project, SqlIdColumnName = $"aproject.id", SqlValueColumnName = $"aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = Biz.AyaType.Contract, SqlIdColumnName = $"acontract.id", SqlValueColumnName = $"acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.customercontactname" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = $"apm.onsite" });
            // The postal address fields and the delivery address fields below read two separate
            // sets of apm columns.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.postcode" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.address" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.city" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.region" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.country" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = $"apm.addresspostal" });
            // Latitude and longitude are decimal fields read straight from the PM row.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = $"apm.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = $"apm.longitude" });
            // The sixteen PM-level custom fields all read apm.customfields and are neither
            // filterable nor sortable. Unlike the item custom fields, they set no TKeySection.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = $"apm.customfields" });
        }

        /// <summary>
        /// Builds filters that are always applied and are not shown to the user. The base filter is
        /// always present. clientCriteria is read as "id,type" and adds a loan unit filter only
        /// when both parts parse, the type is LoanUnit and the id is nonzero. For example, "42,T",
        /// where T is LoanUnit's integer value, adds metaloanunit = 42. A null or empty string
        /// splits into one element, so only the base filter is returned. currentUserId and
        /// userRoles are not read here.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            //THIS LIST SHOWS PM ITEM LOANS
            //SO IT NEEDS THE CRITERIA TO BE THAT THE PMITEMLOAN ID IS NOT NULL
            //BUT FOR HANDLING LOANUNIT IT SHOULD BE LIMITED TO THIS LOAN UNIT TOO

            var ret = new List<DataListFilterOption>();
            {
                // Because of the left joins in SQLFrom, this filter removes PM and item rows that
                // have no loan, so each remaining row is one real loan.
                DataListFilterOption itemDefinedConditional = new DataListFilterOption() { Column = "metapmitemloanid" };
                itemDefinedConditional.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
                ret.Add(itemDefinedConditional);
            }
            // Null becomes an empty string before splitting, and each part is trimmed, so " 42 , 7
            // " parses the same as "42,7". Any parts after the second are ignored.
            var lstClientCriteria = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // A single value with no type part is not enough to know what the id refers to, so
            // only the base filter applies.
            if (lstClientCriteria.Length > 1)
            {
                // The second part must be an integer type code; any non-numeric text ends
                // processing with only the base filter.
                if (!int.TryParse(lstClientCriteria[1], out int typeAsInt))
                    return ret;
                // Casting an int to the enum does not fail for undefined values, so the comparison
                // that follows is what rejects unknown codes.
                Biz.AyaType aType = (Biz.AyaType)typeAsInt;
                if (aType != Biz.AyaType.LoanUnit)
                    return ret;
                // The id is checked only after the type is confirmed as LoanUnit, so unparseable
                // ids for other types never reach this step.
                if (!long.TryParse(lstClientCriteria[0], out long AIdFilter))
                    return ret;
                // An id of zero is treated as no selection, so the list is not narrowed to a
                // nonexistent unit.
                if (AIdFilter == 0)
                    return ret;
                if (aType == Biz.AyaType.LoanUnit)
                {
                    // Targets the metaloanunit meta column defined in the constructor, which holds
                    // apmitemloan.loanunitid.
                    DataListFilterOption LoanUnitFilter = new DataListFilterOption() { Column = "metaloanunit" };
                    // The filter value is the trimmed text of the first part, not the parsed
                    // number, so the text passes through in the form the client sent it.
                    LoanUnitFilter.Items.Add(new DataListColumnFilter { value = lstClientCriteria[0], op = "=" });
                    ret.Add(LoanUnitFilter);
                }
            }
            // The result always holds the loan-exists filter, plus at most one loan unit filter.
            return ret;
        }

    }//eoc
}//eons
