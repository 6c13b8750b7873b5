/*
 * Defines a list of work order item parts for the data list system: one row per part line on a
 * work order item, joined with the item it belongs to and the work order header above that. The
 * constructor fills the inherited properties: the SQL from clause, the roles allowed to read the
 * list, default columns and sort, and field definitions that map each list field key to the SQL
 * columns for its id, displayed value and optional colour. The field keys named in the default
 * columns, sort and filters must match FieldKey values defined here. DataListInternalCriteria is a
 * separate call that returns server side filters. It always drops rows without a part line, and it
 * can add a filter that narrows the list to a single part.
 */
using System;
using System.Transactions;

using System.Linq;
using System.Collections.Generic;
using System.Data;
using Microsoft.EntityFrameworkCore;

using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.DataList
{
    //NOTE: this datalist specifies it ISN'T paging in the case where there are no filters specified by the user
    //it retrieves all records in that case, this is so UI's like scheduler and Mobile can use it to fetch all work order items
    //for a complete data resource suitable for those application UI's
    internal class WorkOrderItemPartDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Builds the whole list definition in the base properties. Field definitions are kept in a
        /// list, so their order here is the order in which they are added.
        /// </summary>
        public WorkOrderItemPartDataList(long translationId) : base()
        {
            //set the base query
            DefaultListAType = AyaType.WorkOrder;
            // Every join is a left join, so a work order with no items, or an item with no part
            // lines, still produces a row, with nulls in every aworkorderitempart and apart
            // column. For example, a work order with two items, the first holding three parts and
            // the second none, yields four joined rows. The not null filter on metawoitempartid in
            // DataListInternalCriteria cuts that to three. Joins further down hang off
            // aworkorderitem or aworkorderitempart, so renaming an alias here breaks every field
            // definition that uses it.
            SQLFrom = @"from viewworkorder 
                left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id)
                left join acustomer on (viewworkorder.customerid=acustomer.id)
                left join aheadoffice on (acustomer.headofficeid=aheadoffice.id)
                left join aproject on (viewworkorder.projectid=aproject.id)
                left join acontract on (viewworkorder.contractid=acontract.id)
                left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid
                left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) 
                left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) 
                left join aworkorderitempart on aworkorderitem.id=aworkorderitempart.workorderitemid
                left join apart on (aworkorderitempart.partid=apart.id)
                left join apartwarehouse on (aworkorderitempart.partwarehouseid=apartwarehouse.id)
                left join ataxcode on (aworkorderitempart.taxpartsaleid=ataxcode.id)
                ";

            // Access is taken from the role set for WorkOrder, not from a part specific type, so
            // anyone who may read or change work orders can use this list.
            var RoleSet = BizRoles.GetRoleSet(DefaultListAType);
            // The two role flag sets are combined with a bitwise OR, so a user holding roles from
            // either set is allowed.
            this.AllowedRoles = RoleSet.ReadFullRecord | RoleSet.Change;

            // These are FieldKey values, not translation keys. WorkOrderItemSequence, for
            // instance, matches the field whose TKey is "Sequence". Each must exist among the
            // field definitions below.
            this.DefaultColumns = new List<string> {
                "WorkOrderSerialNumber",
                "WorkOrderItemSequence",
                "WorkOrderItemSummary",
                "Customer",
                "WorkOrderServiceDate",
                "WorkOrderItemPartPartID",
                "WorkOrderItemPartQuantity"

            };

            // Each key is a FieldKey and each value is a direction marker. With these values, rows
            // fall by work order serial with "-", then item sequence and part name with "+". All
            // part lines of one item therefore sit together under their work order.
            this.DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderSerialNumber", "-" }, { "WorkOrderItemSequence", "+" },  { "WorkOrderItemPartPartID", "+" } };


            // The list is created fresh here, and each Add below appends one column definition
            // that the UI can show, filter or sort.
            this.FieldDefinitions = new List<DataListFieldDefinition>();

            // The row id column: SqlIdColumnName is the work order item part record's own id
            // rather than apart.id, so each list row is identified by its part line. The text
            // shown is the part's name from the apart join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartPartID",
                FieldKey = "WorkOrderItemPartPartID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Part,
                SqlIdColumnName = "aworkorderitempart.id",
                SqlValueColumnName = "apart.name",
                IsRowId = true
            });

            // The id is the warehouse id stored on the part line, and the name comes from the
            // apartwarehouse join. A part line without a warehouse shows an empty value because of
            // the left join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartPartWarehouseID",
                FieldKey = "WorkOrderItemPartPartWarehouseID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.PartWarehouse,
                SqlIdColumnName = "aworkorderitempart.partwarehouseid",
                SqlValueColumnName = "apartwarehouse.name"
            });

            // There is no SqlIdColumnName, so this is a plain decimal value with no record behind
            // it to open.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartQuantity",
                FieldKey = "WorkOrderItemPartQuantity",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "aworkorderitempart.quantity"
            });

            // Same shape as the quantity field, but reads the suggested quantity stored on the
            // same part line.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartSuggestedQuantity",
                FieldKey = "WorkOrderItemPartSuggestedQuantity",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "aworkorderitempart.suggestedquantity"
            });

            // Description and serials reuse the work order item part id as their id, so opening
            // either leads to the same row as the part column; the UPC opens the part itself.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartUPC",
                FieldKey = "PartUPC",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Part,
                SqlIdColumnName = "aworkorderitempart.partid",
                SqlValueColumnName = "apart.upc"
            });

            // The text comes from the part line's own description column, not from the part
            // record.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartDescription",
                FieldKey = "WorkOrderItemPartDescription",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Part,
                SqlIdColumnName = "aworkorderitempart.id",
                SqlValueColumnName = "aworkorderitempart.description"
            });

            // The field key and translation key are used as they stand. The value is the serials
            // column of the work order item part.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PurchaseOrderItemSerialNumbers",
                FieldKey = "PurchaseOrderItemSerialNumbers",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Part,
                SqlIdColumnName = "aworkorderitempart.id",
                SqlValueColumnName = "aworkorderitempart.serials"
            });

            // The tax code is looked up through taxpartsaleid on the part line. When that id is
            // null, the left join gives a null name.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPartTaxPartSaleID",
                FieldKey = "WorkOrderItemPartTaxPartSaleID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.TaxCode,
                SqlIdColumnName = "aworkorderitempart.taxpartsaleid",
                SqlValueColumnName = "ataxcode.name"
            });

 
            // A meta field that holds the work order item part id as a value, so that filters can
            // test it. DataListInternalCriteria tests it against "*NULL*" to remove rows the left
            // joins produced without a part line.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metawoitempartid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aworkorderitempart.id",
                SqlValueColumnName = "aworkorderitempart.id",
                IsMeta = true
            });

            // A meta field that holds the part id of each line. DataListInternalCriteria filters
            // on it with "=" when the caller asks for one part.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metapart",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aworkorderitempart.partid",
                SqlValueColumnName = "aworkorderitempart.partid",
                IsMeta = true
            });



            #region WorkOrderItem fields


            // Item notes are shown under the summary translation key. The id column points at the
            // item, so the value leads to the work order item.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.notes"
            });



            // The translation key is "Sequence" while the field key is WorkOrderItemSequence.
            // Default columns and sort refer to the field key.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.sequence"
            });




            // Plain text with no id column, read from the item row joined above.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aworkorderitem.technotes"
            });


            // A Tags field read from the item, kept separate from the work order's own tags
            // further down under the "workordertags" key.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aworkorderitem.tags"
            });



            // Besides the id and name, SqlColorColumnName supplies the status colour from the same
            // aworkorderitemstatus join, so name and colour come from one row.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aworkorderitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name"
            });

            // Priority follows the same pattern as item status: id on the item, and name and
            // colour from the aworkorderitempriority join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aworkorderitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name"
            });





            // A date and time value read straight from the item, with no lookup join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aworkorderitem.requestdate"
            });



            // A Bool field read from the item row. Rows with no item carry null here because of
            // the left join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aworkorderitem.warrantyservice"
            });

            // Custom fields 1 to 16 all read the same aworkorderitem.customfields column and
            // differ only by field key and translation key. TKeySection groups them under
            // WorkOrderItem. Every one is marked not filterable and not sortable.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom1",
                FieldKey = "workorderitemcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1. Only the field key and translation key change.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom2",
                FieldKey = "workorderitemcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom3",
                FieldKey = "workorderitemcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom4",
                FieldKey = "workorderitemcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom5",
                FieldKey = "workorderitemcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom6",
                FieldKey = "workorderitemcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom7",
                FieldKey = "workorderitemcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom8",
                FieldKey = "workorderitemcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom9",
                FieldKey = "workorderitemcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1. Field keys run up to workorderitemcustom16 in
            // this series.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom10",
                FieldKey = "workorderitemcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom11",
                FieldKey = "workorderitemcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom12",
                FieldKey = "workorderitemcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom13",
                FieldKey = "workorderitemcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom14",
                FieldKey = "workorderitemcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // Same shared column as custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom15",
                FieldKey = "workorderitemcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });

            // The last item custom field. Like the others it reads aworkorderitem.customfields, is
            // neither filterable nor sortable, and sits in the WorkOrderItem section.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom16",
                FieldKey = "workorderitemcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection="WorkOrderItem"
            });
            #endregion //WORKORDERITEM


            #region WORKORDER HEADER STUFF

            // The serial is the first default sort key, descending. Its id column is
            // viewworkorder.id, so the value leads to the work order itself rather than to the
            // part line.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSerialNumber",
                FieldKey = "WorkOrderSerialNumber",
                AType = AyaType.WorkOrder,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "viewworkorder.id",
                SqlValueColumnName = "viewworkorder.serial"
            });

            // The customer comes from the customerid on the work order view, so every part line of
            // one work order shows the same customer.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });


            // The head office is reached through the customer's headofficeid, not through the work
            // order. A customer with no head office gives a null here.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });


            // The status comes from viewworkorder.laststatusid joined to aworkorderstatus, with
            // colour from the same join.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderStatus",
                FieldKey = "WorkOrderStatus",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderStatus,
                SqlIdColumnName = "viewworkorder.laststatusid",
                SqlColorColumnName = "aworkorderstatus.color",
                SqlValueColumnName = "aworkorderstatus.name"
            });





            // The work order's notes are shown under the WorkOrderSummary translation key with the
            // field key "workordernotes". This is distinct from the item summary above.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.notes"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                //getting tkey editor failure on tag keyword otherwise so putting tags for the key which is correct
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "viewworkorder.tags"
            });


            // Project and contract both hang off ids on the work order view, and both use left
            // joins. A work order without one shows nulls and still keeps its rows.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });

            // Contract name and id come from the acontract join on viewworkorder.contractid.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });



            // Reference number fields are plain text read from the work order view, with no id
            // column.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.internalreferencenumber"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.customerreferencenumber"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.customercontactname"
            });

            // Service date is one of the default columns. It is a DateTime value taken from the
            // work order view.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderServiceDate",
                FieldKey = "WorkOrderServiceDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "viewworkorder.servicedate"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCloseByDate",
                FieldKey = "WorkOrderCloseByDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "viewworkorder.completebydate"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInvoiceNumber",
                FieldKey = "WorkOrderInvoiceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.invoicenumber"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "viewworkorder.onsite"
            });


            // The five fields from here on read the postal address columns of the work order view.
            // The five after them read the physical address columns. Field keys with "post" in
            // them belong to the postal set.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postaddress"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcity"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postregion"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcountry"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcode"
            });


            // The physical address set begins here. It reads address, city, region, country and
            // addresspostal from the work order view.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.address"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.city"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.region"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.country"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.addresspostal"
            });




            // Latitude and longitude are Decimal fields read from the work order view.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "viewworkorder.latitude"
            });

            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "viewworkorder.longitude"
            });


            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCloseByDate",
                FieldKey = "WorkOrderCloseByDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "viewworkorder.closebydate"
            });

            // The value column is an unqualified name, so it must resolve to exactly one column
            // among the joined tables and view. If another joined table gets a column with the
            // same name, the query becomes ambiguous. It is shown as a TimeSpan.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderAge",
                FieldKey = "WorkOrderAge",
                UiFieldDataType = UiFieldDataType.TimeSpan,
                SqlValueColumnName = "expwoage"

            });




            // The same rule as the age field applies: durationtocompleted is an unqualified column
            // name, shown as a TimeSpan.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "TimeToCompletion",
                FieldKey = "TimeToCompletion",
                UiFieldDataType = UiFieldDataType.TimeSpan,
                SqlValueColumnName = "durationtocompleted"

            });


            // Work order custom fields 1 to 16 all read viewworkorder.customfields and are grouped
            // under the WorkOrder section. Like the item set, none can be filtered or sorted.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom1",
                FieldKey = "workordercustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom2",
                FieldKey = "workordercustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom3",
                FieldKey = "workordercustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom4",
                FieldKey = "workordercustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom5",
                FieldKey = "workordercustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom6",
                FieldKey = "workordercustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom7",
                FieldKey = "workordercustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom8",
                FieldKey = "workordercustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom9",
                FieldKey = "workordercustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom10",
                FieldKey = "workordercustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom11",
                FieldKey = "workordercustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom12",
                FieldKey = "workordercustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom13",
                FieldKey = "workordercustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom14",
                FieldKey = "workordercustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // Same shared column as work order custom field 1.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom15",
                FieldKey = "workordercustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            // The last work order custom field. It reads the same column and section as the other
            // fifteen.
            this.FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom16",
                FieldKey = "workordercustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection="WorkOrder"
            });

            #endregion //workorder

        }//eoc

        /// <summary>
        /// Returns the server side filters for this list. The returned list always holds the not
        /// null filter on the part line, and it may also hold one part filter built from
        /// clientCriteria. Only clientCriteria affects the result in this method.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            //Intentionally not paging with this...UI's like scheduler, etc. wanted to use this dataset

            var FilterOptionList = new List<DataListFilterOption>();
            // This filter is added before any parsing. Every return path therefore keeps it, even
            // when clientCriteria is null, malformed or names another type.
            var PartFilterOption = new DataListFilterOption() { Column = "metawoitempartid" };
            // "*NULL*" with "!=" removes rows where the left joins found no work order item part.
            // Those are work orders with no items, or items with no part lines.
            PartFilterOption.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });

            // The filter is added to the result before any parsing, so an early return still
            // carries it.
            FilterOptionList.Add(PartFilterOption);

            // A null clientCriteria becomes an empty string. Splitting "" gives one empty element,
            // so the length check below fails and only the not null filter is returned. "41, 39"
            // becomes ["41", "39"] after trimming, and any elements past the second are never
            // read.
            var criteria = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();

            //if BOTH part id & part type specified then add a internal filter for part
            //it's not possible to do this with UI so allowing it from this endpoint allows API user to do that:
            // "myfilter": ["41, 39"],  <- first is the target Part, the second its type identifier 39 here

            if (criteria.Length > 1)
            {
                // The second element is the type number. If it is not an integer, for example "41,
                // abc", no part filter is added.
                int desiredType = 0;
                if (Int32.TryParse(criteria[1], out desiredType))
                {
                    // Casting an int to the enum does not check that the number names a member.
                    // Any integer goes through, and only the comparison below decides.
                    AyaType rootType = (AyaType)desiredType;
                    // Any type other than Part returns at once with just the not null filter. Only
                    // a part target is supported here.
                    if (rootType != AyaType.Part)
                        return FilterOptionList;

                    long part = 0;
                    // The first element must parse as a long. For "x, n" with n being Part, the
                    // parse fails and no part filter is added.
                    if (long.TryParse(criteria[0], out part))
                    {
                        // Zero is treated as "no part", so "0, n" returns only the not null
                        // filter. Negative numbers are not caught here and go on to the filter.
                        if (part == 0)
                            return FilterOptionList;

                        if (rootType == AyaType.Part)
                        {
                            // The filter targets the metapart meta field defined in the
                            // constructor, which holds aworkorderitempart.partid.
                            var partOption = new DataListFilterOption() { Column = $"metapart" };
                            // The value passed is the trimmed text of the first element, not the
                            // parsed long. " 41" becomes "41", while "041" parses as 41 but is
                            // passed on as "041".
                            partOption.Items.Add(new DataListColumnFilter() { value = criteria[0], op = "=" });
                            FilterOptionList.Add(partOption);
                        }
                    }
                }
            }

            // This holds one filter, or two when a valid part id and the Part type were both
            // given.
            return FilterOptionList;
        }//eof DataListInternalCriteria



    }//eoc
}//eons
