/*
 * Defines one of the program's data lists, with one row for each unit attached to a work order
 * item. The constructor fills inherited settings: the SQL FROM clause, the roles allowed to read
 * the list, the default columns and sort, and one field definition for each selectable column.
 * Each definition maps a field key to the SQL column that holds its value, and sometimes to an id
 * or colour column as well. DataListInternalCriteria runs per request and returns extra filters
 * keyed by the meta field keys defined in the constructor. Those filters limit rows to real unit
 * records and can narrow the list to one unit or one unit model. The criteria code refers to
 * fields by FieldKey string, so renaming a meta key in the constructor quietly breaks the matching
 * filter.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Api.Controllers;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    /// <summary>
    /// Inherits its query-building settings from DataListProcessingBase and implements
    /// IDataListInternalCriteria, so callers can ask it for filters the client cannot remove. The
    /// definitions set in the constructor are the only column source the criteria method can point
    /// at.
    /// </summary>
    internal class WorkOrderItemUnitDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Builds the whole list configuration up front. The translationId argument is not read
        /// anywhere in the shown body. Field definitions are appended in a fixed order, and the one
        /// marked IsRowId sits first.
        /// </summary>
        public WorkOrderItemUnitDataList(long translationId)
        {
            // Role lookup and the list's default object type both come from AyaType.WorkOrder,
            // even though each row is a work order item unit.
            DefaultListAType = AyaType.WorkOrder;
            // Every join is a left join that starts from viewworkorder and runs down through items
            // to item units and then units. A work order with no items, or an item with no units,
            // still produces one row with null columns for the missing levels. An item with three
            // units produces three rows. The criteria method filters out the null-unit rows. Every
            // table alias used in a SqlValueColumnName, SqlIdColumnName or SqlColorColumnName
            // below must be joined here.
            SQLFrom = "from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) left join aworkorderitemunit on aworkorderitem.id=aworkorderitemunit.workorderitemid left join aunit on (aworkorderitemunit.unitid=aunit.id) ";

            // Fetches the permission sets registered for work orders, so access to this list
            // follows work order rights rather than any unit-specific rights.
            BizRoleSet bizRoleSet = BizRoles.GetRoleSet(DefaultListAType);
            // Combines two role sets with a bitwise OR. A user holding either the full-read roles
            // or the change roles for work orders can open the list.
            AllowedRoles = bizRoleSet.ReadFullRecord | bizRoleSet.Change;
            // These strings are FieldKey values, not TKeys. For example, "WorkOrderItemUnit"
            // refers to the row-id field whose TKey is "Unit". Each entry must match a FieldKey
            // defined below, using the same letter case.
            DefaultColumns = new List<string>() { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "WorkOrderServiceDate", "WorkOrderItemUnit","WorkOrderItemUnitNotes" };
            // Sorts first by work order serial, then by item sequence, then by unit. Each key is
            // paired with a direction sign, and the first and third keys share the same sign.
            // Entries in this dictionary are also FieldKeys.
            DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, {"WorkOrderItemUnit","-"} };

             // A new, empty list is created here. The order of the Add calls that follow fixes the
             // order in which the definitions are stored.
             FieldDefinitions = new List<DataListFieldDefinition>();

            //row id column, must be the first column
            FieldDefinitions.Add(new DataListFieldDefinition { TKey="Unit", FieldKey = "WorkOrderItemUnit", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemUnit, SqlIdColumnName = "aworkorderitemunit.id", SqlValueColumnName = "aunit.serial", IsRowId = true });

            // Uses the same id column as the row-id field, so a notes cell links to the same work
            // order item unit record as the unit cell in that row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitNotes", FieldKey = "WorkOrderItemUnitNotes", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemUnit, SqlIdColumnName = "aworkorderitemunit.id", SqlValueColumnName = "aworkorderitemunit.notes" });
            // Has no SqlIdColumnName or AType, so the tags value is shown without any link to a
            // record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitTags", FieldKey = "WorkOrderItemUnitTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitemunit.tags" });

            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom1", FieldKey = "workorderitemunitcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            // Sixteen unit-level custom fields all read from the one
            // aworkorderitemunit.customfields column. The FieldKey suffix, 1 to 16, picks which
            // custom slot each one shows. All of them are set as neither filterable nor sortable.
            // TKeySection "WorkOrderItemUnit" groups them apart from the item-level and
            // order-level custom fields, whose TKeys follow the same numbering.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom2", FieldKey = "workorderitemunitcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom3", FieldKey = "workorderitemunitcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom4", FieldKey = "workorderitemunitcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom5", FieldKey = "workorderitemunitcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom6", FieldKey = "workorderitemunitcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom7", FieldKey = "workorderitemunitcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom8", FieldKey = "workorderitemunitcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom9", FieldKey = "workorderitemunitcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom10", FieldKey = "workorderitemunitcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom11", FieldKey = "workorderitemunitcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom12", FieldKey = "workorderitemunitcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom13", FieldKey = "workorderitemunitcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom14", FieldKey = "workorderitemunitcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom15", FieldKey = "workorderitemunitcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemUnitCustom16", FieldKey = "workorderitemunitcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitemunit.customfields", TKeySection = "WorkOrderItemUnit" });


            //META
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metawoitemunitid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aworkorderitemunit.id", SqlValueColumnName = "aworkorderitemunit.id", IsMeta = true });
            // Meta fields hold raw ids for filtering and are marked IsMeta. "metaunit" is
            // referenced by name in DataListInternalCriteria, which compares it against the
            // client-supplied id. This field and the "metawoitemunitid" field just above must keep
            // these exact FieldKeys.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metaunit", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aworkorderitemunit.unitid", SqlValueColumnName = "aworkorderitemunit.unitid", IsMeta = true });
            // Reads the model id from the joined aunit row, not from the item unit. This lets the
            // criteria method match every unit of a given model. Where a row has no unit, the
            // value is null and an equality filter on a model id cannot match it.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metaunitmodel", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aunit.unitmodelid", SqlValueColumnName = "aunit.unitmodelid", IsMeta = true });

            // The item's notes column appears under the summary label. Its id column links the
            // cell to the work order item, which is a different target from the unit-level fields
            // that link to item units.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
            // Sequence is an Integer type, so it sorts numerically. The default sort uses it as
            // the second key, which places items in order within each work order.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
            // The tech notes, tags, request date and warranty fields for items have no id column,
            // so none of them link to a record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitem.tags" });
            // Shows the status name and also carries the status row's color column for display.
            // The id comes from the item's status foreign key. Rows whose item has no status get
            // null values through the left join.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            // A Date type, read straight from the item row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
            // A Boolean type. Rows with no item at all, which the left join allows, give null here
            // rather than false.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitem.warrantyservice" });
            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            // The item-level custom fields mirror the unit-level set. There are sixteen slots
            // stored in aworkorderitem.customfields and grouped under TKeySection "WorkOrderItem",
            // and none of them can be filtered or sorted.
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

            // The work order serial is the first default sort key. Because it is an Integer type,
            // serial 100 sorts after serial 99 rather than by text order. Its id column links to
            // the work order itself.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });

            // Reached through the customer join on viewworkorder.customerid. The id column lets
            // the cell link to the customer record.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // Head office is reached one level further, through the customer's headofficeid. A
            // work order with no customer, or a customer with no head office, gives a null here.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });

            // The status is taken from viewworkorder.laststatusid, so it shows the order's latest
            // status together with its color, not a history of statuses.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });

            // Several FieldKeys here are lower-case and differ from their TKeys, such as
            // "workordernotes" under the TKey "WorkOrderSummary". Anything that refers to these
            // fields, including DefaultColumns, must use the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });

            // Project and contract each come from their own left join on the work order's foreign
            // key and are null when the order has none.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            // Plain text columns read straight from viewworkorder, with no id column and no link.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });
            // A default column. It is a Date type read from viewworkorder.servicedate.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "viewworkorder.onsite" });

            //ADDRESS*********
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" });
            // The postal address fields read the post* columns of viewworkorder, while the group
            // starting below reads the physical address columns. Both groups have TKeys beginning
            // with "Address", so only the FieldKeys and columns tell them apart.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" });

            // The physical address fields use the unprefixed address columns of viewworkorder.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" });

            // A single postal code field for the physical address, kept apart from the postcode
            // field in the postal group above.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" });

            // Latitude and longitude are Decimal types taken from the work order view, not from
            // the customer or the unit.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" });

            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });

            // These column names have no table prefix, unlike the fields above. In SQL they must
            // resolve to exactly one table or view in the FROM clause, or the query fails as
            // ambiguous.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.Duration, SqlValueColumnName = "expwoage" });
            // A Duration type like the work order age, read from an unprefixed column in the same
            // way.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.Duration, SqlValueColumnName = "durationtocompleted" });


            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            // The order-level custom fields follow the same pattern as the other two sets. There
            // are sixteen slots in viewworkorder.customfields, grouped under "WorkOrder", and none
            // can be filtered or sorted.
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

        //required by IDataListInternalCriteria
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // The non-null unit filter is added before any parsing. Every exit path below returns
            // this list, so the filter is present even when clientCriteria is malformed.
            List<DataListFilterOption> ret = new List<DataListFilterOption>();

            //ONLY RETURN WORKORDERITEMS THAT HAVE AN ACTUAL WOIU
            var fo = new DataListFilterOption() { Column = "metawoitemunitid" };
            // Because of the left joins, an item without units shows a null item unit id. This
            // filter on the meta id field removes those rows. It depends on the field keyed
            // "metawoitemunitid" being defined in the constructor.
            fo.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
            // At this point ret holds one filter. A valid unit or model criterion adds a second
            // one, and both are returned together.
            ret.Add(fo);

            // Expects criteria in the form "id,type". A null string becomes empty, each part is
            // trimmed, and parts beyond the second are ignored. For example, " 42 , 7 " becomes
            // ["42","7"]. An empty or null input gives a single empty element.
            var crit = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // One part, or no comma at all, skips the narrowing step and returns only the
            // unit-present filter.
            if (crit.Length > 1)
            {
                // The second part must parse as an integer type code. Text such as "42,abc" fails
                // this check and returns early with only the first filter.
                int sourciusyTypeInt = 0;
                // Any parse failure below ends the method the same way, so a bad criterion widens
                // the list to all item units rather than raising an error.
                if (!int.TryParse(crit[1], out sourciusyTypeInt))
                    return ret;

                // The cast accepts any integer, including values that name no AyaType. The check
                // on the next line is what limits the accepted types.
                AyaType searchForItemType = (AyaType)sourciusyTypeInt;
                // Only the unit and unit model types lead to a second filter. Any other type code,
                // even a valid one, is ignored.
                if (searchForItemType != AyaType.Unit && searchForItemType != AyaType.UnitModel)
                    return ret;

                // The id part is parsed only to validate it and test it for zero. The filter value
                // itself is the trimmed string.
                long searchForId = 0;
                if (!long.TryParse(crit[0], out searchForId))
                    return ret;

                // An id of zero adds no filter, so "0,<unit type>" returns every item unit, the
                // same as giving no criteria at all.
                if (searchForId == 0)
                    return ret;

                // Exactly one case runs, because the check above already allows only these two
                // types.
                switch (searchForItemType)
                {
                    case AyaType.Unit:
                        {
                            // Targets the meta field keyed "metaunit", which compares against
                            // aworkorderitemunit.unitid.
                            var foUnit = new DataListFilterOption() { Column = "metaunit" };
                            // Passes the trimmed text, not the parsed long. An input of "007"
                            // passes validation as 7, but the filter value sent is "007".
                            foUnit.Items.Add(new DataListColumnFilter { value = crit[0], op = "=" });
                            ret.Add(foUnit);
                            break;
                        }
                    case AyaType.UnitModel:
                        {
                            // The variable name foUnit is reused here for a filter on
                            // "metaunitmodel", which reads aunit.unitmodelid and therefore matches
                            // every unit of that model.
                            var foUnit = new DataListFilterOption() { Column = "metaunitmodel" };
                            foUnit.Items.Add(new DataListColumnFilter { value = crit[0], op = "=" });
                            ret.Add(foUnit);
                            break;
                        }
                }
            }

            // Holds either the single unit-present filter or that filter plus one unit or model
            // filter. It never holds more than two.
            return ret;
        }//eof datalistinternalcriteria


    }//eoc
}//eons
