/*
 * Defines a data list with one row per work order item expense, shown beside columns from its
 * item, its work order, and the work order's customer, head office, project, contract and status.
 * The constructor sets the SQL FROM clause, the roles allowed to use the list, and the default
 * columns and sort. It also adds one field definition per selectable column, mapping a FieldKey to
 * the SQL columns that supply its id, its value and sometimes its color. The FROM clause chains
 * LEFT JOINs from the work order view to items and then to expenses, so work orders or items
 * without expenses still produce joined rows whose expense id is null. DataListInternalCriteria
 * returns a fixed filter on the hidden expense id column that removes those rows.
 */
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.DataList;
using System.Collections.Generic;

namespace AyaNova.DataList
{
    /// <summary>
    /// Builds its whole schema in the constructor, and through IDataListInternalCriteria adds one
    /// filter that is built the same way for every user and every client criteria string.
    /// </summary>
    internal class WorkOrderItemExpenseDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Only assigns fields and fills lists; it runs no query. Order matters in one place:
        /// DefaultListAType must be set first, because the role lookup further down reads it.
        /// </summary>
        public WorkOrderItemExpenseDataList(long translationId)
        {
            // Work order is the list's type even though each row is an expense, so the role set
            // fetched below is the work order's and access to the list follows work order roles.
            DefaultListAType = AyaType.WorkOrder;

            //FROM
            //Set the base SQL FROM part of the select statement 
            /*** NOTE!: 
                 
            1) If tables are added here, need to add to reporting views!
            Reporting view definitions are generated from this list schema file definition so keep that in sync as well

            2) For some reason a LEFT JOIN doesn't have a space directly after the
            closing parenthesis, an INNER JOIN however DOES!?!?
            */
            SQLFrom = @"
            from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) 
            left join acustomer on (viewworkorder.customerid=acustomer.id) 
            left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) 
            left join aproject on (viewworkorder.projectid=aproject.id) 
            left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) 
            left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) 
            left join aworkorderitemexpense on aworkorderitem.id=aworkorderitemexpense.workorderitemid left join auser on (aworkorderitemexpense.userid=auser.id) 
            left join ataxcode on (aworkorderitemexpense.chargetaxcodeid=ataxcode.id) 
            ";

            //For the where claws of the user's list
            AyaNova.Biz.BizRoleSet BRS = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The two role masks are ORed together, so the allowed set is the union of the work
            // order's full-read roles and its change roles; a role in neither set is not included.
            this.AllowedRoles = BRS.ReadFullRecord | BRS.Change;

            ///COLUMNS
            //If client doesn't specify these columns, use these
            //NOTE! Add/remove tags will only show if tags come up in clients view of columns
            DefaultColumns = new List<string>() { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "WorkOrderServiceDate", "WorkOrderItemExpenseName", "WorkOrderItemExpenseChargeAmount", "WorkOrderItemExpenseUserID" };

            //Define default sort columns order
            DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderSerialNumber", "-" }, { "WorkOrderItemSequence", "+" } };

            //NOTE: For client side, if it's a custom field, the FieldKey required will be the CustomIndex "value" and NOT the tkey value which will be something like lang token SomeCustomFields.3 even though this is named TKey
            //      This is because developers will always know what the index of the custom field is in UI
            //Other fields, the FieldKey will be the TKey

            //Define available columns and mapping to SQL
            //
            //DATA MODEL NAME to UI FIELD KEY MAPPING:
            //The APPLICATION is loosely based on the data model (example priority = aworkorderitempriority)
            //The DATA MAPPING might be exactly the same (example Warranty = warranty)
            //Sometimes the names are mapped to different names where it makes sense (example Tags = tag)
            //
            FieldDefinitions = new List<DataListFieldDefinition>();

            //WorkOrderItemExpenselist table columns (the workorderitem list columns)
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseName", FieldKey = "WorkOrderItemExpenseName", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemExpense, SqlIdColumnName = "aworkorderitemexpense.id", SqlValueColumnName = "aworkorderitemexpense.name", IsRowId = true });
            // Total cost, tax paid and charge amount all use the expense id as their id column,
            // with the expense AType, which is the same id the row id column carries. Each money
            // cell is therefore tied to the expense on its own row.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTotalCost", FieldKey = "WorkOrderItemExpenseTotalCost", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Money, SqlIdColumnName = "aworkorderitemexpense.id", SqlValueColumnName = "aworkorderitemexpense.totalcost" });
            // Tax paid is mapped from its own stored column beside total cost; nothing in this
            // list computes one from the other.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseTaxPaid", FieldKey = "WorkOrderItemExpenseTaxPaid", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Money, SqlIdColumnName = "aworkorderitemexpense.id", SqlValueColumnName = "aworkorderitemexpense.taxpaid" });
            // Charge amount appears in DefaultColumns by this exact FieldKey, so renaming or
            // removing the definition means changing that list too.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeAmount", FieldKey = "WorkOrderItemExpenseChargeAmount", AType = AyaType.WorkOrderItemExpense, UiFieldDataType = UiFieldDataType.Money, SqlIdColumnName = "aworkorderitemexpense.id", SqlValueColumnName = "aworkorderitemexpense.chargeamount" });
            // The key says UserID, but the displayed, sorted and filtered value is auser.name. The
            // id column is the expense's user id. The value is null when the expense has no user,
            // because auser is LEFT JOINed.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseUserID", FieldKey = "WorkOrderItemExpenseUserID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.User, SqlIdColumnName = "aworkorderitemexpense.userid", SqlValueColumnName = "auser.name" });
            // A plain flag with no AType or id column, so only the stored value is mapped and no
            // record id travels with it; the reimburse flag below is the same.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeToCustomer", FieldKey = "WorkOrderItemExpenseChargeToCustomer", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitemexpense.chargetocustomer" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseReimburseUser", FieldKey = "WorkOrderItemExpenseReimburseUser", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitemexpense.reimburseuser" });
            // The shown name comes from the joined ataxcode row, while the id is the expense's own
            // chargetaxcodeid. An expense with no tax code gets a null name because the join is
            // LEFT.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemExpenseChargeTaxCodeID", FieldKey = "WorkOrderItemExpenseChargeTaxCodeID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.TaxCode, SqlIdColumnName = "aworkorderitemexpense.chargetaxcodeid", SqlValueColumnName = "ataxcode.name" });
            // A hidden meta column that carries the expense id under the key metawoitemexpenseid.
            // DataListInternalCriteria filters on this exact key, so a rename here must be matched
            // there.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitemexpenseid", UiFieldDataType = UiFieldDataType.MetaHid, SqlIdColumnName = "aworkorderitemexpense.id", SqlValueColumnName = "aworkorderitemexpense.id", IsMeta = true });
            //WorkOrderItemlist table columns
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
            // Sequence is only the translation key. DefaultColumns and DefaultSortBy refer to the
            // FieldKey WorkOrderItemSequence, so that is the name to keep in sync.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
            // Tech notes have no id or AType, unlike the summary above, which pairs
            // aworkorderitem.notes with the item id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aworkorderitem.technotes" });
            // Item tags are an integer array separate from the work order tags defined further
            // down under the key workordertags; one row can show both.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.ArrayOfInt, SqlValueColumnName = "aworkorderitem.tags" });
            // The name and color come from aworkorderitemstatus through the item's own status id.
            // The work order's status is the separate WorkOrderStatus field, which is read through
            // viewworkorder.laststatusid.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            // Priority follows the item status pattern: the id is the item's priority id, and the
            // LEFT JOIN leaves the name and color null when the item has no priority.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            // A date from the item row, distinct from the work order's service date, which is one
            // of the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitem.warrantyservice" });
            //Custom fields
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            // All sixteen item custom entries read the same aworkorderitem.customfields column and
            // differ only in their keys, which is why none of them is filterable or sortable. The
            // workorderitemcustomN keys keep them apart from the workordercustomN entries of the
            // work order.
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

            //WorkOrderList table columns
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
            // The customer id is taken from the joined acustomer row rather than
            // viewworkorder.customerid. The two match whenever a customer row is found; otherwise
            // acustomer.id and the name are both null.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // Head office is reached only through the customer, so it is null when the work order
            // has no customer or the customer has no head office. Its FieldKey, which differs from
            // its TKey, is the name clients use.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // This is the status of the work order as a whole, read through the view's
            // laststatusid, with the color supplied alongside the name.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
            // Work order notes are keyed workordernotes; the item notes appear separately as
            // WorkOrderItemSummary.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.notes" });
            // Work order tags use the shared TKey Tags but the FieldKey workordertags, which keeps
            // them apart from WorkOrderItemTags.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.ArrayOfInt, SqlValueColumnName = "viewworkorder.tags" });
            // Project and contract below follow the customer pattern: the id and name come from
            // the joined table, and both are null when no row matches.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            // The reference numbers and the contact name are plain strings from the view, with no
            // linked record id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.customercontactname" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.invoicenumber" });
            // Onsite is a plain boolean from the view; like the other unlinked fields, it has no
            // id column.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "viewworkorder.onsite" });
            // The postal address parts come from the view's post columns and reuse the shared
            // Address translation keys. The lower-case FieldKeys are what clients send.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcode" });
            // The physical address parts mirror the postal ones and are read from the view's
            // unprefixed address columns.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.address" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.city" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.region" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.country" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.addresspostal" });
            // Latitude and longitude are typed Float, unlike the other address parts, which are
            // String.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Float, SqlValueColumnName = "viewworkorder.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Float, SqlValueColumnName = "viewworkorder.longitude" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
            // expwoage and durationtocompleted are not qualified by a table name, so the database
            // resolves them from whichever joined table has such a column. Adding a table with a
            // column of the same name to the FROM clause would make the reference ambiguous.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.Time, SqlValueColumnName = "expwoage" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.Time, SqlValueColumnName = "durationtocompleted" });
            // Work order custom fields repeat the item pattern against viewworkorder.customfields,
            // with TKeySection WorkOrder instead of WorkOrderItem, and are likewise neither
            // filterable nor sortable.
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
        /// Internal base filters for the datalist
        /// </summary>
        /// <returns></returns>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId,
AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on each call, so one caller's changes never reach another call's
            // result; none of the arguments affects what it holds.
            var defaultDataListInternalCriteria = new List<DataListFilterOption>();

            // Keeps only rows that have an expense. The LEFT JOINs produce a row with a null
            // expense id for each work order without items and each item without expenses, and
            // this != test against the *NULL* token on metawoitemexpenseid drops those rows. For
            // example, a work order with two items, one with three expenses and one with none,
            // yields four joined rows, and three remain.
            defaultDataListInternalCriteria.Add(new DataListFilterOption() { Column = "metawoitemexpenseid", Items = new List<DataListColumnFilter>() { new DataListColumnFilter() { value = "*NULL*", op = "!=" } } });
            return defaultDataListInternalCriteria;
        }

    }//eoc
}//eons
