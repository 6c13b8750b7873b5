using System.Collections.Generic;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    ///<summary>
    ///Workorder workorder item list
    ///NOTE: this is a pseudo-viewer, just displaying the relevant row, but ordering by the wo serial
    /// </summary>
    internal class WorkOrderItemDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// translationId is not used while building this definition. All columns, defaults and
        /// joins are fixed here and hold the same for every user.
        /// </summary>
        public WorkOrderItemDataList(long translationId)
        {
            // Rights and roles come from the parent work order type, not the item type, so this
            // list follows the same access as work orders.
            DefaultListAType = AyaType.WorkOrder;
            // Every join is a left join so a work order still yields a row when its status,
            // customer, head office, project or contract is unset; those columns then read as
            // null. The aworkorderitem join fans out to one row per item, and the two item lookup
            // joins hang off it, so they must stay after it.
            SQLFrom = @"from viewworkorder 
left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id)
left join acustomer on (viewworkorder.customerid=acustomer.id)
left join aheadoffice on (acustomer.headofficeid=aheadoffice.id)
left join aproject on (viewworkorder.projectid=aproject.id)
left join acontract on (viewworkorder.contractid=acontract.id)
left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid 
left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id)
left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) ";
            // Any role that can read the full work order record or change it may open this list.
            // Roles that see only part of a work order get no access here.
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            //Note: this list is as global as it's parent workorders
            AllowedRoles = (roleSet.ReadFullRecord | roleSet.Change);

            //WORKORDERITEM DEFAULTS
            DefaultColumns = new List<string> {
               "WorkOrderSerialNumber",
                "WorkOrderItemSequence",
                "WorkOrderItemSummary",
                "WorkOrderItemWorkOrderStatusID",
                "WorkOrderItemPriorityID",                
                "Customer",
                "WorkOrderServiceDate"
            };

            // Newest work order serial first, then items in ascending sequence inside each work
            // order. Sorting only by serial would leave the order of items within one work order
            // unset.
            DefaultSortBy = new Dictionary<string, string>() { { "WorkOrderSerialNumber", "-" }, { "WorkOrderItemSequence", "+" } };

            //LIST PROCESSING FIELD DEFINITIONS
            FieldDefinitions = new List<DataListFieldDefinition>();

            //WORKORDERITEM
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.notes",
                IsRowId = true
            });


            //Workorder item stuff
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.sequence"
            });
            // Plain text column with no AType or id, so it shows as a value without navigation.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aworkorderitem.technotes"
            });


            // Tags belong to the item and are separate from the work order tags further below.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.TagList,
                SqlValueColumnName = "aworkorderitem.tags"
            });
            // The id column is the item's status id, so filtering and navigation act on the status
            // record, while the name and color come from the joined aworkorderitemstatus row. With
            // no status set, all three read as null.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aworkorderitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name"
            });

            // Same pattern as item status: the id comes from the item, and the name and color come
            // from the joined aworkorderitempriority table, which are null when no priority is
            // set.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aworkorderitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name"
            });

            // The item request date, separate from the work order service date that is in the
            // default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aworkorderitem.requestdate"
            });
            // Shown as a boolean on each item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aworkorderitem.warrantyservice"
            });

            //WorkOrderItem Custom fields
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom1",
                FieldKey = "workorderitemcustom1",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            // Same storage as custom field 1. Only the entry key changes.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom2",
                FieldKey = "workorderitemcustom2",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            // Same storage as custom field 1. Only the entry key changes.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom3",
                FieldKey = "workorderitemcustom3",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom4",
                FieldKey = "workorderitemcustom4",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom5",
                FieldKey = "workorderitemcustom5",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom6",
                FieldKey = "workorderitemcustom6",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom7",
                FieldKey = "workorderitemcustom7",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom8",
                FieldKey = "workorderitemcustom8",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom9",
                FieldKey = "workorderitemcustom9",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom10",
                FieldKey = "workorderitemcustom10",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom11",
                FieldKey = "workorderitemcustom11",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom12",
                FieldKey = "workorderitemcustom12",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom13",
                FieldKey = "workorderitemcustom13",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom14",
                FieldKey = "workorderitemcustom14",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom15",
                FieldKey = "workorderitemcustom15",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom16",
                FieldKey = "workorderitemcustom16",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "aworkorderitem.customfields",
                TKeySection = "WorkOrderItem"  //Customers group custom fields on the workorder item under the WorkOrderItem category
            });

            //Meta fields
            //NEEDED TO NAV TO REVIEW THIS WORK ORDER ITEM
            //do not appear in column selector as not in list of fields
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metawoitemid",
                UiFieldDataType = UiFieldDataType.Meta,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.id",
                IsMeta = true
            });


            //WorkOrder stuff
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSerialNumber",
                FieldKey = "WorkOrderSerialNumber",
                AType = AyaType.WorkOrder,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "viewworkorder.id",
                SqlValueColumnName = "viewworkorder.serial"
            });

            // Customer, head office, project and contract values come from left joins and read as
            // null when the work order has no link; the id column lets the cell navigate to that
            // record when it is set.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });
            // The head office is reached only through the customer, so it is null when the work
            // order has no customer, even if a head office exists elsewhere.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });
            // The status id is the work order's last status from the view, not the item status, so
            // two items of one work order always show the same value here.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderStatus",
                FieldKey = "WorkOrderStatus",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderStatus,
                SqlIdColumnName = "viewworkorder.laststatusid",
                SqlColorColumnName = "aworkorderstatus.color",
                SqlValueColumnName = "aworkorderstatus.name"
            });

            // The work order notes, which repeat on each item row; the item notes are the
            // WorkOrderItemSummary column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.notes"
            });
            // The work order tags, which repeat on each item row and are distinct from
            // WorkOrderItemTags.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.TagList,
                SqlValueColumnName = "viewworkorder.tags"
            });
            // Null when the work order has no project, because of the left join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });
            // Null when the work order has no contract, because of the left join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });
            // Work order level text, repeated on each item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.internalreferencenumber"
            });
            // Work order level text, repeated on each item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.customerreferencenumber"
            });
            // Work order level text, repeated on each item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.customercontactname"
            });
            // In the default columns, so it shows on each item row for its work order.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderServiceDate",
                FieldKey = "WorkOrderServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "viewworkorder.servicedate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCloseByDate",
                FieldKey = "WorkOrderCloseByDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "viewworkorder.completebydate"
            });
            // Work order level, so all items of one work order share the invoice number.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInvoiceNumber",
                FieldKey = "WorkOrderInvoiceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.invoicenumber"
            });
            // Work order level flag, repeated on each item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "viewworkorder.onsite"
            });
            // The postal address fields read the post columns of the view and are kept apart from
            // the delivery address fields below.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postaddress"
            });
            // Part of the postal address, not the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcity"
            });
            // Part of the postal address, not the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postregion"
            });
            // Part of the postal address, not the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcountry"
            });
            // Part of the postal address, not the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.postcode"
            });
            // The delivery address fields read the plain address columns of the view.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.address"
            });
            // Part of the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.city"
            });
            // Part of the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.region"
            });
            // Part of the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.country"
            });
            // Part of the delivery address.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "viewworkorder.addresspostal"
            });
            // Float so numeric filters and sorts apply to latitude.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Float,
                SqlValueColumnName = "viewworkorder.latitude"
            });
            // Float so numeric filters and sorts apply to longitude.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Float,
                SqlValueColumnName = "viewworkorder.longitude"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCloseByDate",
                FieldKey = "WorkOrderCloseByDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "viewworkorder.closebydate"
            });
            // expwoage and durationtocompleted have no table prefix, so they must resolve to
            // columns the view exposes uniquely. A joined table with a column of the same name
            // would make them ambiguous.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderAge",
                FieldKey = "WorkOrderAge",
                UiFieldDataType = UiFieldDataType.Time,
                SqlValueColumnName = "expwoage"
            });
            // Read as a time span, like WorkOrderAge.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "TimeToCompletion",
                FieldKey = "TimeToCompletion",
                UiFieldDataType = UiFieldDataType.Time,
                SqlValueColumnName = "durationtocompleted"
            });

            //Purposely skipping Duration time fields as they were all covered and labour hours no longer available to report

            //WORKORDER CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom1",
                FieldKey = "workordercustom1",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            // Same storage as work order custom field 1. Only the entry key changes.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom2",
                FieldKey = "workordercustom2",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom3",
                FieldKey = "workordercustom3",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom4",
                FieldKey = "workordercustom4",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom5",
                FieldKey = "workordercustom5",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom6",
                FieldKey = "workordercustom6",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom7",
                FieldKey = "workordercustom7",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom8",
                FieldKey = "workordercustom8",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom9",
                FieldKey = "workordercustom9",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom10",
                FieldKey = "workordercustom10",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom11",
                FieldKey = "workordercustom11",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom12",
                FieldKey = "workordercustom12",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom13",
                FieldKey = "workordercustom13",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom14",
                FieldKey = "workordercustom14",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom15",
                FieldKey = "workordercustom15",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom16",
                FieldKey = "workordercustom16",
                IsCustomField = true,
                IsFilterable = false, //since it's not stored in SQL
                IsSortable = false, //since it's not stored in SQL
                SqlValueColumnName = "viewworkorder.customfields",
                TKeySection = "WorkOrder"  //Customers group custom fields on the WO under the WorkOrder category
            });

        }//eoc


        /// <summary>
        /// Supplies the filters the server always applies to this list. currentUserId, userRoles
        /// and clientCriteria are not read here, so every caller gets the same single criterion.
        /// </summary>
        public List<Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // An empty list here would let item-less work orders through as rows with blank item
            // fields.
            var ret = new List<Models.DataListFilterOption>();
            //filters are OR'ed within a column item, ANDED between column items


            var meta = new Models.DataListFilterOption
            {
                Column = "metawoitemid",
            };
            // The left join to aworkorderitem yields one row per line item, and a single row with
            // null item columns for a work order that has no items. Requiring metawoitemid to be
            // not null drops those rows, so every row shown is a real work order item.
            meta.Items.Add(new Models.DataListColumnFilter { value = "*NULL*", op = "!=" });
            // This criterion is added on every request whatever the user or clientCriteria.
            // Filters are ANDed between columns, so it narrows any filter the user builds and
            // cannot be widened by one.
            ret.Add(meta);

            return ret;
        }//eof DataList Internal Criteria



    }//eoc
}//eons
