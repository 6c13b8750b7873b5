/*
 * Describes a list of preventive maintenance expense rows for the data list machinery: one row for
 * each expense on an item of a PM schedule, along with columns from the item, the PM, its
 * customer, head office, project and contract. The constructor sets up everything the base class
 * holds: the FROM clause, the default type, the allowed roles, the default columns and sort, and
 * one definition per selectable field. Every join in the FROM clause is a left join, so PMs with
 * no items and items with no expenses still produce joined rows with null expense columns.
 * DataListInternalCriteria then adds a fixed filter on the meta expense id that is meant to remove
 * those rows. Together, the field definitions and that filter decide which rows and values a
 * client can see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    /// <summary>
    /// Implements IDataListInternalCriteria so that, besides the field definitions, the list can
    /// supply its own filter that is not built from client input.
    /// </summary>
    internal class PMItemExpenseDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Only constructs state, and the order matters little except that DefaultListAType must be
        /// set before it is used for the role lookup just below.
        /// </summary>
        public PMItemExpenseDataList(long translationId)
        {
            DefaultListAType = AyaType.PM;
            // The join chain is apm → apmitem → apmitemexpense, with lookup tables hanging off
            // each level. With left joins, a PM that has two items, one with three expenses and
            // one with none, yields four rows: three expense rows plus one row whose
            // apmitemexpense columns are all null. Each table alias used by a SqlIdColumnName,
            // SqlValueColumnName or SqlColorColumnName below must appear in this clause.
            SQLFrom = "from apm left join acustomer on (apm.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (apm.projectid = aproject.id) left join acontract on (apm.contractid = acontract.id)left join apmitem on apm.id=apmitem.pmid left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) left join apmitemexpense on apmitem.id=apmitemexpense.pmitemid left join auser on (apmitemexpense.userid=auser.id) left join ataxcode on (apmitemexpense.chargetaxcodeid=ataxcode.id) ";

            // Roles come from the PM type rather than the expense type, so access to this list
            // follows PM permissions.
            BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the roles that may read full PM records with those that may change them.
            AllowedRoles = brs.ReadFullRecord | brs.Change;

            // Each entry must equal a FieldKey defined below, not a TKey. For example,
            // "WorkOrderItemSequence" matches the definition whose TKey is just "Sequence".
            DefaultColumns = new List<string>() { "PMSerialNumber", "Customer","PMNextServiceDate","PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary","WorkOrderItemExpenseName","WorkOrderItemExpenseChargeAmount", "WorkOrderItemExpenseUserID"};

            // Sorts first by PM serial and then, among rows with equal serials, by item sequence.
            // Like the default columns, both keys name FieldKeys.
            DefaultSortBy =
               new Dictionary<string, string>() {
                   { "PMSerialNumber","-"},   
                   { "WorkOrderItemSequence","+"},
                };

            // Starts a new list each time an instance is built, so the definitions are not shared
            // between instances.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // The expense id is the row id, so each row opens or identifies one expense record. It
            // is not the schedule or the item. The name, cost, tax, charge and user fields below
            // share the same id column except the user, so they link to that same expense.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseName", FieldKey = "WorkOrderItemExpenseName", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemExpense, SqlIdColumnName = "apmitemexpense.id", SqlValueColumnName = "apmitemexpense.name", IsRowId = true });
            // Total cost and tax paid are read straight from the expense row as currency, and each
            // carries the expense id so the value links to that expense.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTotalCost", FieldKey = "WorkOrderItemExpenseTotalCost", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "apmitemexpense.id", SqlValueColumnName = "apmitemexpense.totalcost" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTaxPaid", FieldKey = "WorkOrderItemExpenseTaxPaid", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "apmitemexpense.id", SqlValueColumnName = "apmitemexpense.taxpaid" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeAmount", FieldKey = "WorkOrderItemExpenseChargeAmount", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Currency, SqlIdColumnName = "apmitemexpense.id", SqlValueColumnName = "apmitemexpense.chargeamount" });
            // The id is the expense's user, and the shown value is the user's name from the auser
            // join. When the expense has no user, the value is null.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseUserID", FieldKey = "WorkOrderItemExpenseUserID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.User, SqlIdColumnName = "apmitemexpense.userid", SqlValueColumnName = "auser.name" });
            // These two flags have no id column or AType, so they show as plain yes/no values and
            // link to nothing.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeToCustomer", FieldKey = "WorkOrderItemExpenseChargeToCustomer", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apmitemexpense.chargetocustomer" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseReimburseUser", FieldKey = "WorkOrderItemExpenseReimburseUser", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apmitemexpense.reimburseuser" });
            // The id is the expense's charge tax code and the shown text is the tax code name from
            // the ataxcode join. It is null when the expense names no tax code.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeTaxCodeID", FieldKey = "WorkOrderItemExpenseChargeTaxCodeID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.TaxCode, SqlIdColumnName = "apmitemexpense.chargetaxcodeid", SqlValueColumnName = "ataxcode.name" });
            // Hidden meta column that carries the raw expense id. DataListInternalCriteria filters
            // on this exact FieldKey, so renaming it here breaks that filter.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitemexpenseid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "apmitemexpense.id", SqlValueColumnName = "apmitemexpense.id", IsMeta = true });
            // The item's notes column feeds the summary value, and the item id makes the value
            // link to the PM item.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.notes" });
            // FieldKey and TKey differ here: the default columns and sort use
            // "WorkOrderItemSequence", while the label comes from the "Sequence" translation key.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.sequence" });
            // Tech notes and item tags are values only, with no id column, so they carry no link.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apmitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "apmitem.tags" });
            // Besides the name and id, the status supplies a colour column from the joined status
            // table. All three are null when the item has no status.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "apmitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            // Priority uses the same pattern as status, with its own colour column from
            // aworkorderitempriority.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "apmitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apmitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apmitem.warrantyservice" });
            // All sixteen item custom fields read the single apm item customfields column and are
            // told apart only by FieldKey. None can be filtered or sorted. Only these item ones
            // set TKeySection, which the PM-level custom fields further down leave unset.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            // Hidden meta column carrying the raw PM item id, which goes alongside the expense id
            // meta column.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.id", IsMeta = true });
            // The serial is the PM's visible number, and it links to the PM record through apm.id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMSerialNumber", FieldKey = "PMSerialNumber", AType = AyaType.PM, UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });
            // PM dates come straight from the apm row with no join, so they are the same on every
            // expense row of one schedule.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.stopgeneratingdate" });
            // The FieldKey is "pmactive" even though the translation key is the generic "Active".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.active" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.nextservicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.generatedate" });
            // Customer name and id come from the left join on apm.customerid, so both are null
            // when the PM has no customer.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // Head office is reached only through the customer's headofficeid. It is null when the
            // PM has no customer or the customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // Despite its translation key, this value is the PM's own notes column.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.notes" });
            // These are the PM's tags, which are kept apart from the item tags defined with
            // FieldKey "WorkOrderItemTags".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "apm.tags" });
            // Project and contract each come from their own left join on the PM's foreign key and
            // are null when the PM does not set one.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            // Reference numbers and contact name are plain text on the apm row and do not link.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.customercontactname" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.onsite" });
            // The postal address fields and the physical address fields that follow are separate
            // apm columns, each with its own FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcode" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.address" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.city" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.region" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.country" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.addresspostal" });
            // Latitude and longitude are typed as decimals rather than strings, which sets how
            // they are displayed and filtered.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.longitude" });
            // The PM-level custom fields share the apm customfields column in the same way the
            // item ones share theirs. They cannot be filtered or sorted, and they set no
            // TKeySection.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
        }

        /// <summary>
        /// Internal filtering to exclude rows that have no expense record
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on every call, and it holds exactly one filter option no matter
            // which user, roles or client criteria are passed in.
            List<DataListFilterOption> internalCriteria = new List<DataListFilterOption>();
            // The column must match the meta FieldKey defined in the constructor,
            // "metawoitemexpenseid".
            DataListFilterOption dlfo = new DataListFilterOption() { Column = "metawoitemexpenseid" };
            // Pairs the "*NULL*" token with "!=" so that only rows whose expense id is present
            // pass. In the four-row example above, the item row with no expense is dropped and the
            // three expense rows remain.
            dlfo.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
            // The option is added only after its single column filter has been attached, so
            // callers always receive a complete criterion.
            internalCriteria.Add(dlfo);
            return internalCriteria;
        }
    }
}
