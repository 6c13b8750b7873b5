/*
 * Defines a data list of work order part requests. The constructor sets one SQL FROM clause that
 * chains left joins from the work order view through its items down to each item's part requests,
 * then to their parts, warehouses and purchase orders. It then registers the default columns, the
 * default sort and every selectable field along with the table column it reads. DefaultColumns,
 * DefaultSortBy and the internal criterion all refer to fields by FieldKey. Because the joins are
 * left joins, items without part requests still produce rows, so DataListInternalCriteria adds a
 * filter on the request id meta field to drop them.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;
using AyaNova.Models;
namespace AyaNova.DataList
{
    /// <summary>
    /// Takes its list settings from DataListProcessingBase and implements
    /// IDataListInternalCriteria, so the list can also provide a filter built in code, apart from
    /// the field setup in the constructor.
    /// </summary>
    internal class WorkOrderItemPartRequestDataList : DataListProcessingBase, IDataListInternalCriteria
    {

        /// <summary>
        /// Only assigns inherited settings. Order matters in one place: AllowedRoles reads
        /// DefaultListAType, so that type is set first.
        /// </summary>
        public WorkOrderItemPartRequestDataList(long translationId)
        {
            // AllowedRoles looks up its role set from this type, so this must be assigned before
            // that line; part requests take their permissions from work orders, not from parts.
            DefaultListAType = AyaType.WorkOrder;

            // Each left join keeps every row from its left side. A work order with two items, one
            // holding three part requests and one holding none, gives four rows: three with
            // request data and one whose request columns are null, which the internal criterion
            // then removes. Lookups such as customer, project, contract and status leave null
            // values where their id is absent.
            SQLFrom = "from viewworkorder "
+ "left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) "
+ "left join acustomer on (viewworkorder.customerid=acustomer.id) "
+ "left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) "
+ "left join aproject on (viewworkorder.projectid=aproject.id) "
+ "left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid "
+ "left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) "
+ "left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) "
+ "left join aworkorderitempartrequest on aworkorderitem.id=aworkorderitempartrequest.workorderitemid "
+ "left join apart on (aworkorderitempartrequest.partid=apart.id) "
+ "left join apartwarehouse on (aworkorderitempartrequest.partwarehouseid=apartwarehouse.id) "
+ "left join apurchaseorderitem on (aworkorderitempartrequest.purchaseorderitemid=apurchaseorderitem.id) "
+ "left join apurchaseorder on (apurchaseorderitem.purchaseorderid=apurchaseorder.id) ";

            // The bitwise OR merges the flags of the work order role set's full read roles and its
            // change roles into one value.
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).ReadFullRecord | BizRoles.GetRoleSet(DefaultListAType).Change;


            // Each entry must equal a FieldKey added below, not a TKey. For example, the purchase
            // order column is listed as WorkOrderItemPartRequestPurchaseOrder although its TKey is
            // PurchaseOrder.
            DefaultColumns = new List<string>() { "WorkOrderSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "WorkOrderServiceDate",
            "WorkOrderItemPartRequestPartID", "WorkOrderItemPartRequestQuantity", 
            "WorkOrderItemPartRequestPurchaseOrder", "WorkOrderItemPartRequestOrderedDate", "WorkOrderItemPartRequestExpectedReceiveDate",
            "WorkOrderItemPartRequestReceived"};

            // Keys are FieldKeys and each value is a direction marker: the serial number is marked
            // '-', while item sequence and part are marked '+'.
            DefaultSortBy = new Dictionary<string, string>();

            DefaultSortBy.Add("WorkOrderSerialNumber", "-");
            DefaultSortBy.Add("WorkOrderItemSequence", "+");
            DefaultSortBy.Add("WorkOrderItemPartRequestPartID", "+");

            //FIELDS
            FieldDefinitions = new List<DataListFieldDefinition>();

            //WORKORDERITEMPARTREQUEST
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPartRequestPartID", FieldKey = "WorkOrderItemPartRequestPartID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Part, SqlIdColumnName = "aworkorderitempartrequest.id", SqlValueColumnName = "apart.name", IsRowId = true });
            // The warehouse id comes straight from the request row, while the name shown comes
            // from the joined warehouse table, so a request without a warehouse id gets a null
            // name.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPartRequestPartWarehouseID", FieldKey = "WorkOrderItemPartRequestPartWarehouseID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.PartWarehouse, SqlIdColumnName = "aworkorderitempartrequest.partwarehouseid", SqlValueColumnName = "apartwarehouse.name" });
            // With no id column or AType, this holds a plain decimal with no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPartRequestQuantity", FieldKey = "WorkOrderItemPartRequestQuantity", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aworkorderitempartrequest.quantity" });
            // Unlike the part name column, this takes its id from the part rather than the part
            // request row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PartUPC", FieldKey = "PartRequestPartUPC", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Part, SqlIdColumnName = "aworkorderitempartrequest.partid", SqlValueColumnName = "apart.upc" });
            // The three purchase order fields share apurchaseorder.id as their id column, so each
            // links to the same order. They reach it only through the request's purchase order
            // item, so a request with no such item gets nulls in all three.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PurchaseOrder", FieldKey = "WorkOrderItemPartRequestPurchaseOrder", UiFieldDataType = UiFieldDataType.Number, AType = AyaType.PurchaseOrder, SqlIdColumnName = "apurchaseorder.id", SqlValueColumnName = "apurchaseorder.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PurchaseOrderExpectedReceiveDate", FieldKey = "WorkOrderItemPartRequestExpectedReceiveDate", AType = AyaType.PurchaseOrder, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "apurchaseorder.id", SqlValueColumnName = "apurchaseorder.expectedreceivedate" });
            // TKey and FieldKey differ here; DefaultColumns uses the FieldKey
            // WorkOrderItemPartRequestOrderedDate.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PurchaseOrderOrderedDate", FieldKey = "WorkOrderItemPartRequestOrderedDate", AType = AyaType.PurchaseOrder, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "apurchaseorder.id", SqlValueColumnName = "apurchaseorder.ordereddate" });
            // Read from the request row itself, so it needs no join; it sits beside the quantity
            // in the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPartRequestReceived", FieldKey = "WorkOrderItemPartRequestReceived", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aworkorderitempartrequest.received" });
            // Has no TKey and is marked IsMeta, and both its id and value read the request id. Its
            // FieldKey is the exact Column that DataListInternalCriteria filters on, so the two
            // names must stay identical.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metawoitempartrequestid", UiFieldDataType = UiFieldDataType.Guidref, SqlIdColumnName = "aworkorderitempartrequest.id", SqlValueColumnName = "aworkorderitempartrequest.id", IsMeta=true });


            //WORKORDERITEM
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" });
            // DefaultSortBy and DefaultColumns refer to this by the FieldKey
            // WorkOrderItemSequence, not by the TKey Sequence.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "aworkorderitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tag, SqlValueColumnName = "aworkorderitem.tags" });
            // Besides the id and name, this reads a color from the joined item status table; the
            // priority field below follows the same pattern with its own table.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aworkorderitem.requestdate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "aworkorderitem.warrantyservice" });

            // Adds 16 fields, workorderitemcustom1 through workorderitemcustom16, that all read
            // the single aworkorderitem.customfields column and differ only by the number in their
            // keys; none are filterable or sortable.
            for (int i = 1; i <= 16; i++)
                FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderItemCustom{i}", FieldKey = $"workorderitemcustom{i}", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });


            //WORKORDER
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The head office is reached through the customer's headofficeid, so it is null when
            // the work order has no customer or the customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // Uses the view's laststatusid, with the color taken from the joined aworkorderstatus
            // row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
            // The TKey is WorkOrderSummary, but the value is the notes column and the FieldKey is
            // workordernotes.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tag, SqlValueColumnName = "viewworkorder.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.customercontactname" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.invoicenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "viewworkorder.onsite" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postaddress" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.postcode" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.address" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.country" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "viewworkorder.addresspostal" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
            // expwoage and durationtocompleted have no table prefix, so the database must resolve
            // each to exactly one of the joined sources; both are typed as durations.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.DurationSpan, SqlValueColumnName = "expwoage" });

            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.DurationSpan, SqlValueColumnName = "durationtocompleted" });

            // Repeats the 16-field custom pattern against viewworkorder.customfields, with keys
            // workordercustom1 to workordercustom16 so they do not collide with the item custom
            // keys.
            for (int i = 1; i <= 16; i++)
                FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom{i}", FieldKey = $"workordercustom{i}", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });

        }//eoc

        /// <summary>
        /// Builds one filter option on the metawoitempartrequestid meta field with a single '!='
        /// '*NULL*' item, keeping only rows whose part request id is present. In the four-row
        /// example from the FROM clause, the null row is dropped and three remain.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            //hide any rows without a request
            var l = new List<DataListFilterOption>();
            // Column holds the FieldKey of the meta field, not a SQL column name.
            var f = new DataListFilterOption { Column = "metawoitempartrequestid" };
            f.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });
            l.Add(f);
            return l;
        }





    }//eoc

}//eons
