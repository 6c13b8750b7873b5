/*
 * Configures a data list of work order item loans. Its FROM clause left-joins work orders through
 * their items to loan records, loan units and tax codes, and also joins status, priority,
 * customer, head office, project and contract lookups. The constructor fills the inherited
 * settings in order: list type, role mask, default columns and sort, then field definitions that
 * map each FieldKey to SQL id, value and color columns for work order, item, address and custom
 * data. DataListInternalCriteria adds filters the list imposes on itself, keyed on two meta fields
 * from the constructor. It always adds a loan id filter, and adds a loan unit filter when the
 * client criteria names a loan unit by id. The default column and sort names, and the meta column
 * names used by the criteria, must each match a FieldKey defined here.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;

using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// Declares no fields of its own; all of its state is the inherited settings the constructor
    /// assigns. DataListInternalCriteria ties back to that state only through the two meta
    /// FieldKeys it names, so those keys link the two members.
    /// </summary>
    internal class WorkOrderItemLoanDataList : DataListProcessingBase, IDataListInternalCriteria
    {


        /// <summary>
        /// The names in DefaultColumns and DefaultSortBy are FieldKey values, not TKeys, so each
        /// must match a FieldKey added further down. For example, the default column
        /// WorkOrderItemSequence matches the definition whose TKey is Sequence. Renaming a FieldKey
        /// without updating these lists leaves a default that points at nothing.
        /// </summary>
        public WorkOrderItemLoanDataList(long translationId)
        {
            // Assigned before the role lookup below because that lookup reads it; moving the
            // lookup above this line would use whatever value the property held before. The FROM
            // clause that follows uses only left joins from viewworkorder through aworkorderitem
            // to aworkorderitemloan. So a work order with no items, or an item with no loan, still
            // yields a row whose loan columns are null. An item with several loans yields one row
            // per loan, repeating the work order and item columns.
            DefaultListAType = AyaType.WorkOrder;
            //FROM clause with 0 or more joins
            SQLFrom = "from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) left join aworkorderitemloan on aworkorderitem.id=aworkorderitemloan.workorderitemid left join aloanunit on (aworkorderitemloan.loanunitid=aloanunit.id) left join ataxcode on (aworkorderitemloan.taxcodeid=ataxcode.id) ";

            //ALLOWED ROLES
            BizRoleSet brs = BizRoles.GetRoleSet(DefaultListAType);
            // The mask comes from the work order role set, found through DefaultListAType, not
            // from a loan-specific type. The bitwise OR merges the read-full-record and change
            // sets into one value.
            AllowedRoles = brs.ReadFullRecord | brs.Change;  //one of these or cannot access list                  
            //DEFAULT COLUMNS, using external names
            DefaultColumns = new List<string> {
                                    {"WorkOrderSerialNumber"},
                                    {"WorkOrderItemSequence"},
                                    {"WorkOrderItemSummary"},
                                    {"Customer"},
                                    {"WorkOrderServiceDate"},
                                    {"WorkOrderItemLoanUnit"},
                                    {"WorkOrderItemLoanOutDate"},
                                    {"WorkOrderItemLoanDueDate"},
                                    {"WorkOrderItemLoanReturnDate"}                  
                                    };
            //DEFAULT SORT BY
            DefaultSortBy = new Dictionary<string, string>{
                                                    {"WorkOrderSerialNumber","-"},
                                                    {"WorkOrderItemSequence","+"},
                                                    {"WorkOrderItemLoanUnit","+"}
                                                    };
            //Field definitions
            FieldDefinitions = new List<DataListFieldDefinition>();
            // IsRowId marks this field as the row identity. Its id column is
            // aworkorderitemloan.id, so each row is keyed by its loan record, while the visible
            // text is the loan unit name from the aloanunit join. Its AType is WorkOrderItemLoan,
            // unlike the list's default WorkOrder type. On rows where the loan join matched
            // nothing, this id is null.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanUnit",
                    FieldKey = "WorkOrderItemLoanUnit",
                    UiFieldDataType = AyaNova.Biz.UiFieldDataType.Text,
                    AType = AyaNova.Biz.AyaType.WorkOrderItemLoan,
                    SqlIdColumnName = "aworkorderitemloan.id",
                    SqlValueColumnName = "aloanunit.name",
                    IsRowId = true
                });
            // typeof(LoanUnitRateUnit).ToString() gives the namespace-qualified name
            // AyaNova.Biz.LoanUnitRateUnit, which is passed through StringUtil.TrimTypeName to
            // form EnumType. The stored rate column is the value read. There is no id column, so
            // this field carries no link to another record.
            FieldDefinitions.Add(
            new DataListFieldDefinition
            {
                TKey = "WorkOrderItemLoanRate",
                FieldKey = "WorkOrderItemLoanRate",
                UiFieldDataType = AyaNova.Biz.UiFieldDataType.Enum,
                EnumType = StringUtil.TrimTypeName(typeof(AyaNova.Biz.LoanUnitRateUnit).ToString()),
                SqlValueColumnName = "aworkorderitemloan.rate"
            });
            // Has only a value column. Without SqlIdColumnName or AType the field maps to a single
            // column and links to no record, which is the same pattern the date, quantity and
            // other scalar fields below follow.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanNotes",
                    FieldKey = "WorkOrderItemLoanNotes",
                    UiFieldDataType = AyaNova.Biz.UiFieldDataType.Text,
                    SqlValueColumnName = "aworkorderitemloan.notes"
                });
            // Out, due and return dates are three separate Date definitions on the loan row. Each
            // can be picked as a column on its own, and the default columns include all three.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanOutDate",
                    FieldKey = "WorkOrderItemLoanOutDate",
                    UiFieldDataType = AyaNova.Biz.UiFieldDataType.Date,
                    SqlValueColumnName = "aworkorderitemloan.outdate"
                });
            // Like the out date, this reads the loan row directly, so for a work order item
            // without a loan the left join leaves it null.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanDueDate",
                    FieldKey = "WorkOrderItemLoanDueDate",
                    UiFieldDataType = AyaNova.Biz.UiFieldDataType.Date,
                    SqlValueColumnName = "aworkorderitemloan.duedate"
                });
            // Read from aworkorderitemloan.returndate. On rows with no matching loan record it is
            // null because of the left join, the same as the out and due dates.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanReturnDate",
                    FieldKey = "WorkOrderItemLoanReturnDate",
                    UiFieldDataType = AyaNova.Biz.UiFieldDataType.Date,
                    SqlValueColumnName = "aworkorderitemloan.returndate"
                });
            // Typed Decimal, not Integer as the item sequence is, so the list treats the loan
            // quantity as a decimal number.
            FieldDefinitions.Add(
            new DataListFieldDefinition
            {
                TKey = "WorkOrderItemLoanQuantity",
                FieldKey = "WorkOrderItemLoanQuantity",
                UiFieldDataType = AyaNova.Biz.UiFieldDataType.Decimal,
                SqlValueColumnName = "aworkorderitemloan.quantity"
            });
            // Follows the linked-record pattern. The id comes from the loan's taxcodeid and the
            // display name from ataxcode through the last left join, so a loan with no matching
            // tax code still appears, with a null name.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemLoanTaxCodeID",
                    FieldKey = "WorkOrderItemLoanTaxCodeID",
                    UiFieldDataType = UiFieldDataType.Text,
                    AType = AyaType.TaxCode,
                    SqlIdColumnName = "aworkorderitemloan.taxcodeid",
                    SqlValueColumnName = "ataxcode.name"
                });
            //meta used by internal criteria
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    FieldKey = "metawoitemloanid",
                    UiFieldDataType = UiFieldDataType.InternalId,
                    SqlIdColumnName = "aworkorderitemloan.id",
                    SqlValueColumnName = "aworkorderitemloan.id",
                    IsMeta = true
                });
            //meta used by internal criteria
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    FieldKey = "metaloanunit",
                    UiFieldDataType = UiFieldDataType.InternalId,
                    SqlIdColumnName = "aworkorderitemloan.loanunitid",
                    SqlValueColumnName = "aworkorderitemloan.loanunitid",
                    IsMeta = true
                });

            //work order item fields
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemSummary",
                    FieldKey = "WorkOrderItemSummary",
                    AType = AyaType.WorkOrderItem,
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlIdColumnName = "aworkorderitem.id",
                    SqlValueColumnName = "aworkorderitem.notes"
                });
            // TKey Sequence differs from FieldKey WorkOrderItemSequence. Both DefaultColumns and
            // DefaultSortBy refer to the FieldKey, so the TKey can change on its own but renaming
            // the FieldKey breaks both defaults. The id column is the item id, the same one the
            // item summary field uses.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "Sequence",
                    FieldKey = "WorkOrderItemSequence",
                    AType = AyaType.WorkOrderItem,
                    UiFieldDataType = UiFieldDataType.Integer,
                    SqlIdColumnName = "aworkorderitem.id",
                    SqlValueColumnName = "aworkorderitem.sequence"
                });
            // Tech notes come from the item row, not the loan row, so when an item has several
            // loans each of those rows repeats the same value.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemTechNotes",
                    FieldKey = "WorkOrderItemTechNotes",
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aworkorderitem.technotes"
                });
            // Reads the raw aworkorderitem.tags column. The work order's own tags are a separate
            // definition with FieldKey workordertags further down, so the two keys never collide.
            FieldDefinitions.Add(
            new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aworkorderitem.tags"
            });
            // Carries three columns: the item's status id, the status name shown as text, and the
            // status color. Name and color come from aworkorderitemstatus, joined through
            // workorderitemstatusid. This is separate from the work order status field below,
            // which uses a different status table.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemWorkOrderStatusID",
                    FieldKey = "WorkOrderItemWorkOrderStatusID",
                    UiFieldDataType = UiFieldDataType.Text,
                    AType = AyaType.WorkOrderItemStatus,
                    SqlIdColumnName = "aworkorderitem.workorderitemstatusid",
                    SqlColorColumnName = "aworkorderitemstatus.color",
                    SqlValueColumnName = "aworkorderitemstatus.name"
                });
            // Uses the same id, name and color triple as the item status field, taken from
            // aworkorderitempriority through the item's priority id. An item with no matching
            // priority gets a null name and color from the left join.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemPriorityID",
                    FieldKey = "WorkOrderItemPriorityID",
                    UiFieldDataType = UiFieldDataType.Text,
                    AType = AyaType.WorkOrderItemPriority,
                    SqlIdColumnName = "aworkorderitem.workorderitempriorityid",
                    SqlColorColumnName = "aworkorderitempriority.color",
                    SqlValueColumnName = "aworkorderitempriority.name"
                });
            // Another scalar Date taken from the item row, so it is shared by every loan row of
            // the same item.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemRequestDate",
                    FieldKey = "WorkOrderItemRequestDate",
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aworkorderitem.requestdate"
                });
            // A Boolean read from the item row. On a work order that has no items it comes back
            // null, not false, because of the left join.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemWarrantyService",
                    FieldKey = "WorkOrderItemWarrantyService",
                    UiFieldDataType = UiFieldDataType.Boolean,
                    SqlValueColumnName = "aworkorderitem.warrantyservice"
                });


            // Item custom fields 1 to 16 all read the same aworkorderitem.customfields column, so
            // only FieldKey and TKey tell them apart. TKeySection WorkOrderItem separates them
            // from the sixteen work order custom fields, which read viewworkorder.customfields.
            // Each is marked neither filterable nor sortable.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "WorkOrderItemCustom1",
                    FieldKey = "workorderitemcustom1",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                });
            // In this and the later entries the FieldKey is lower case while the TKey keeps
            // capitals, and the number at the end is the only part that changes from one entry to
            // the next.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom2",
                    FieldKey = "workorderitemcustom2",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom3",
                    FieldKey = "workorderitemcustom3",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom4",
                    FieldKey = "workorderitemcustom4",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom5",
                    FieldKey = "workorderitemcustom5",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom6",
                    FieldKey = "workorderitemcustom6",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom7",
                    FieldKey = "workorderitemcustom7",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom8",
                    FieldKey = "workorderitemcustom8",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom9",
                    FieldKey = "workorderitemcustom9",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom10",
                    FieldKey = "workorderitemcustom10",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom11",
                    FieldKey = "workorderitemcustom11",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom12",
                    FieldKey = "workorderitemcustom12",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom13",
                    FieldKey = "workorderitemcustom13",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom14",
                    FieldKey = "workorderitemcustom14",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom15",
                    FieldKey = "workorderitemcustom15",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });
            // Last of the item custom fields. Nothing here generates them in a loop, so adding a
            // seventeenth would need another explicit entry in the same form.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderItemCustom16",
                    FieldKey = "workorderitemcustom16",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "aworkorderitem.customfields",
                    TKeySection = "WorkOrderItem"
                 });

            //BASIC FIELD DEFINITIONS

            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderSerialNumber",
                     FieldKey = "WorkOrderSerialNumber",
                     AType = AyaType.WorkOrder,
                     UiFieldDataType = UiFieldDataType.Integer,
                     SqlIdColumnName = "viewworkorder.id",
                     //NOTE: using serial number but formatted serial number is the front facing identifier for the  workorder
                     SqlValueColumnName = "viewworkorder.serial"
                 });
            // Linked by acustomer.id, not by the work order's customerid column. The two are equal
            // whenever the join matches; when no customer row matches, both id and name come back
            // null.
            FieldDefinitions.Add(
             new DataListFieldDefinition
             {
                 FieldKey = "Customer",
                 TKey = "Customer",
                 UiFieldDataType = UiFieldDataType.Text,
                 AType = AyaType.Customer,
                 SqlIdColumnName = "acustomer.id",
                 SqlValueColumnName = "acustomer.name"
             });
            // The head office is reached in two hops, work order to customer to head office. It is
            // null when either the customer or the customer's headofficeid finds no matching row.
            // FieldKey workorderheadoffice differs from TKey HeadOffice.
            FieldDefinitions.Add(
             new DataListFieldDefinition
             {
                 TKey = "HeadOffice",
                 FieldKey = "workorderheadoffice",
                 UiFieldDataType = UiFieldDataType.Text,
                 AType = AyaType.HeadOffice,
                 SqlIdColumnName = "aheadoffice.id",
                 SqlValueColumnName = "aheadoffice.name"
             });
            // Work order status comes from the view's laststatusid, joined to aworkorderstatus for
            // name and color. It is independent of the item status field above, which joins
            // aworkorderitemstatus.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderStatus",
                     FieldKey = "WorkOrderStatus",
                     UiFieldDataType = UiFieldDataType.Text,
                     AType = AyaType.WorkOrderStatus,
                     SqlIdColumnName = "viewworkorder.laststatusid",
                     SqlColorColumnName = "aworkorderstatus.color",
                     SqlValueColumnName = "aworkorderstatus.name"
                 });
            // TKey WorkOrderSummary maps to the work order's notes column under FieldKey
            // workordernotes, the same way the item summary maps to aworkorderitem.notes.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderSummary",
                     FieldKey = "workordernotes",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.notes"
                 }
            );
            // FieldKey workordertags keeps this distinct from WorkOrderItemTags. Both read a tags
            // column, but from different tables.
            FieldDefinitions.Add(
                new DataListFieldDefinition
                {
                    TKey = "Tags",
                    FieldKey = "workordertags",
                    UiFieldDataType = UiFieldDataType.Tags,
                    SqlValueColumnName = "viewworkorder.tags"
                }
            );
            // Project and the contract that follows use the same linked-record pattern as
            // customer. Each is joined directly from the work order's own foreign key, so a work
            // order without one shows a null id and name.
            FieldDefinitions.Add(
             new DataListFieldDefinition
             {
                 FieldKey = "Project",
                 TKey = "Project",
                 UiFieldDataType = UiFieldDataType.Text,
                 AType = AyaType.Project,
                 SqlIdColumnName = "aproject.id",
                 SqlValueColumnName = "aproject.name"
             });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "Contract",
                     FieldKey = "Contract",
                     UiFieldDataType = UiFieldDataType.Text,
                     AType = AyaType.Contract,
                     SqlIdColumnName = "acontract.id",
                     SqlValueColumnName = "acontract.name"
                 });
            // The reference numbers and contact name are plain text columns from viewworkorder, so
            // they repeat on every loan row of the same work order.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderInternalReferenceNumber",
                     FieldKey = "WorkOrderInternalReferenceNumber",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.internalreferencenumber"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderCustomerReferenceNumber",
                     FieldKey = "WorkOrderCustomerReferenceNumber",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.customerreferencenumber"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderCustomerContactName",
                     FieldKey = "WorkOrderCustomerContactName",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.customercontactname"
                 });
            // Service date is one of the default columns. It comes from the view, so every loan
            // row of a work order shows the same date.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderServiceDate",
                     FieldKey = "WorkOrderServiceDate",
                     UiFieldDataType = UiFieldDataType.Date,
                     SqlValueColumnName = "viewworkorder.servicedate"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderCloseByDate",
                     FieldKey = "WorkOrderCloseByDate",
                     UiFieldDataType = UiFieldDataType.Date,
                     SqlValueColumnName = "viewworkorder.completebydate"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderInvoiceNumber",
                     FieldKey = "WorkOrderInvoiceNumber",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.invoicenumber"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderOnsite",
                     FieldKey = "WorkOrderOnsite",
                     UiFieldDataType = UiFieldDataType.Boolean,
                     SqlValueColumnName = "viewworkorder.onsite"
                 });


            // The postal block has five fields. It uses TKeys from the Address family while the
            // FieldKeys carry a workorderpost prefix, which keeps them distinct from the physical
            // address keys that follow.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "AddressPostalDeliveryAddress",
                     FieldKey = "workorderpostaddress",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.postaddress"
                 }
            );
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "AddressPostalCity",
                     FieldKey = "workorderpostcity",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.postcity"
                 }
            );
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "AddressPostalStateProv",
                     FieldKey = "workorderpostregion",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.postregion"
                 }
            );
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "AddressPostalCountry",
                     FieldKey = "workorderpostcountry",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.postcountry"
                 }
            );
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "AddressPostalPostal",
                     FieldKey = "workorderpostcode",
                     UiFieldDataType = UiFieldDataType.Text,
                     SqlValueColumnName = "viewworkorder.postcode"
                 }
            );
            // The physical address block mirrors the postal one. Its postal code key is
            // workorderaddresspostal, kept distinct from workorderpostcode above.
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressDeliveryAddress",
                      FieldKey = "workorderaddress",
                      UiFieldDataType = UiFieldDataType.Text,
                      SqlValueColumnName = "viewworkorder.address"
                  }
             );
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressCity",
                      FieldKey = "workordercity",
                      UiFieldDataType = UiFieldDataType.Text,
                      SqlValueColumnName = "viewworkorder.city"
                  }
             );
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressStateProv",
                      FieldKey = "workorderregion",
                      UiFieldDataType = UiFieldDataType.Text,
                      SqlValueColumnName = "viewworkorder.region"
                  }
             );
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressCountry",
                      FieldKey = "workordercountry",
                      UiFieldDataType = UiFieldDataType.Text,
                      SqlValueColumnName = "viewworkorder.country"
                  }
             );
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressPostal",
                      FieldKey = "workorderaddresspostal",
                      UiFieldDataType = UiFieldDataType.Text,
                      SqlValueColumnName = "viewworkorder.addresspostal"
                  }
             );
            // Latitude and the longitude that follows are typed Decimal; they are the only numeric
            // fields in the address group.
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressLatitude",
                      FieldKey = "workorderlatitude",
                      UiFieldDataType = UiFieldDataType.Decimal,
                      SqlValueColumnName = "viewworkorder.latitude"
                  }
             );
            FieldDefinitions.Add(
                  new DataListFieldDefinition
                  {
                      TKey = "AddressLongitude",
                      FieldKey = "workorderlongitude",
                      UiFieldDataType = UiFieldDataType.Decimal,
                      SqlValueColumnName = "viewworkorder.longitude"
                  }
             );


            //CALCULATED FIELDS
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderCloseByDate",
                     FieldKey = "WorkOrderCloseByDate",
                     UiFieldDataType = UiFieldDataType.Date,
                     SqlValueColumnName = "viewworkorder.closebydate"
                 });
            // Reads expwoage with no table prefix, so the name must resolve to exactly one column
            // among the joined sources or the query fails. The value is typed Duration.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderAge",
                     FieldKey = "WorkOrderAge",
                     UiFieldDataType = UiFieldDataType.Duration,
                     SqlValueColumnName = "expwoage"
                 });
            // Uses the same unqualified pattern as the age field, reading durationtocompleted as a
            // Duration.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "TimeToCompletion",
                     FieldKey = "TimeToCompletion",
                     UiFieldDataType = UiFieldDataType.Duration,
                     SqlValueColumnName = "durationtocompleted"
                 });


            // Work order custom fields 1 to 16 mirror the item custom fields but read
            // viewworkorder.customfields with TKeySection WorkOrder. As with the item fields,
            // every entry shares one column and differs only in its keys.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                     TKey = "WorkOrderCustom1",
                     FieldKey = "workordercustom1",
                     IsCustomField = true,
                     IsFilterable = false,
                     IsSortable = false,
                     SqlValueColumnName = "viewworkorder.customfields",
                     TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom2",
                    FieldKey = "workordercustom2",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom3",
                    FieldKey = "workordercustom3",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom4",
                    FieldKey = "workordercustom4",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom5",
                    FieldKey = "workordercustom5",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom6",
                    FieldKey = "workordercustom6",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom7",
                    FieldKey = "workordercustom7",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom8",
                    FieldKey = "workordercustom8",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom9",
                    FieldKey = "workordercustom9",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom10",
                    FieldKey = "workordercustom10",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom11",
                    FieldKey = "workordercustom11",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom12",
                    FieldKey = "workordercustom12",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom13",
                    FieldKey = "workordercustom13",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom14",
                    FieldKey = "workordercustom14",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom15",
                    FieldKey = "workordercustom15",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
            // Last work order custom field. The workorder and workorderitem prefixes keep
            // workordercustom16 apart from workorderitemcustom16.
            FieldDefinitions.Add(
                 new DataListFieldDefinition
                 {
                    TKey = "WorkOrderCustom16",
                    FieldKey = "workordercustom16",
                    IsCustomField = true,
                    IsFilterable = false,
                    IsSortable = false,
                    SqlValueColumnName = "viewworkorder.customfields",
                    TKeySection = "WorkOrder"
                 });
        }


        /// <summary>
        /// clientCriteria is read as a comma-separated id and type, for example "42,N" where N is
        /// the numeric value of AyaType.LoanUnit. That input yields two filters, the loan id filter
        /// then a loan unit filter for 42. Null input, a single part, a non-numeric type, a type
        /// other than LoanUnit, a non-numeric id or an id of zero each yield only the loan id
        /// filter.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string? clientCriteria)
        {
            // Every return below hands back this same list, so anything added to it here is
            // present on every path.
            var ret = new List<DataListFilterOption>();
            // Column must equal the meta FieldKey metawoitemloanid from the constructor, which
            // maps to aworkorderitemloan.id; renaming either side breaks the link.
            var rowFilter = new DataListFilterOption() { Column = "metawoitemloanid" };
            // Compares the loan id column against the *NULL* token with !=. The constructor's left
            // joins make this column null on work order and item rows that have no loan record.
            rowFilter.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
            // Added before any parsing, so null or malformed client criteria still leave this
            // filter in place.
            ret.Add(rowFilter);
            //meta fields
            //  0: whatever the number is for the aType
            //  1: the aType enum number
            var selectCriteria = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // Null becomes an empty string, which splits into one element, and "42" alone also
            // gives one part, so both return only the row filter. Trimming each part lets " 42 , N
            // " parse the same as "42,N". Any parts after the second are ignored.
            if (selectCriteria.Length > 1)
            {
                //if it's not a number then get out of here
                if (!int.TryParse(selectCriteria[1], out var typeId))
                    return ret;

                //if it's not a loan unit requested then get out of here
                var t = (AyaType)typeId;
                // The int is cast to AyaType without a range check, since C# enum casts accept any
                // value; an undefined number simply fails this comparison. The type is checked
                // before the id is parsed, so an id sent with another type is never examined.
                if (t != AyaType.LoanUnit) return ret;

                //if it's not a number then get out of here
                if (!long.TryParse(selectCriteria[0], out var id))
                    return ret;

                //if it's a zero then it's the client asking for a 0 filter prototype and it can't match any valid one so
                //we bail and return 0 records
                if (id == default) return ret;

                //LOANUNIT
                if (t == AyaType.LoanUnit)
                {
                    // Reached only with a LoanUnit type and a parsable, non-zero id. The column
                    // metaloanunit is the meta FieldKey that maps to
                    // aworkorderitemloan.loanunitid.
                    var loanUnitFilter = new DataListFilterOption() { Column = "metaloanunit" };
                    // The value is the trimmed text of the first part, not the parsed long, so
                    // text such as "042" is sent as written. A negative id also parses and reaches
                    // this line.
                    loanUnitFilter.Items.Add(new DataListColumnFilter { value = selectCriteria[0], op = "=" });
                    // Appended after the row filter, so a successful parse returns two entries in
                    // that order.
                    ret.Add(loanUnitFilter);
                }
            }
            // Reached both after the loan unit filter is added and when fewer than two parts were
            // given; in the second case the list holds only the loan id filter.
            return ret;
        }

    }



}//eons
