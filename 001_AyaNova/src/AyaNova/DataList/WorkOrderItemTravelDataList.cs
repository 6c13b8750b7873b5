/*
 * Defines a work order travel list: one row per travel record on a work order item, with columns
 * drawn from the item, its work order and the records they point to. The constructor sets the
 * list's parts: the FROM clause that joins these tables, the roles allowed to read the list, the
 * columns shown and sorted by default, and the catalogue of every column a user may pick. Each
 * column's FieldKey is the name that DefaultColumns, DefaultSortBy and the filter refer to.
 * DataListInternalCriteria adds a filter the client cannot remove, on the hidden travel id column,
 * so work order items without travel drop out of the result.
 */
using AyaNova.Biz;
using AyaNova.Models;
using System.Collections.Generic;
namespace AyaNova.DataList {
    /// <summary>
    /// The base class holds the list settings filled in below, and the interface adds the
    /// DataListInternalCriteria method. All setup happens in the constructor, so every instance
    /// carries the same columns, joins and defaults.
    /// </summary>
    internal class WorkOrderItemTravelDataList : DataListProcessingBase, IDataListInternalCriteria{
        /// <summary>
        /// Sets the list's fields in a fixed order. DefaultListAType must be set before the role
        /// lookup below, since that lookup reads it back through this.DefaultListAType.
        /// </summary>
        public WorkOrderItemTravelDataList(long translationId) {
            // The list is filed under the work order type, not the travel type, so the role set
            // read below comes from work order roles.
            DefaultListAType = AyaType.WorkOrder;
            //FROM/JOIN PART 
            SQLFrom = @"from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) left join aworkorderitemtravel on aworkorderitem.id=aworkorderitemtravel.workorderitemid left join auser on (aworkorderitemtravel.userid=auser.id) left join atravelrate on (aworkorderitemtravel.travelrateid=atravelrate.id) left join ataxcode on (aworkorderitemtravel.taxcodesaleid=ataxcode.id) ";
            //used to check row access efficiently
            BizRoleSet brs = BizRoles.GetRoleSet(this.DefaultListAType);
            // The two role masks are joined with a bitwise OR, so a user holding either the full
            // read role or the change role for work orders may see the list. A user who holds
            // neither is refused before the list query runs.
            AllowedRoles = brs.ReadFullRecord | brs.Change; //needed for restricted access by role efficiency
                                                            //DEFAULT REPORT & ALL AVAILABLE COLUMNS
            DefaultColumns = new List<string> {
                  "WorkOrderSerialNumber"
                  , "WorkOrderItemSequence"
                  , "WorkOrderItemSummary"
                  , "Customer"
                  , "WorkOrderServiceDate"
                  , "WorkOrderItemTravelUserID"
                  , "WorkOrderItemTravelRateQuantity"
                  , "WorkOrderItemTravelDistance"
                  , "WorkOrderItemTravelServiceRateID"
            };
            // The sort keys are FieldKey values from the definitions below: serial number with
            // "-", then item sequence and travel user with "+". Sorting by user keeps the travel
            // records of one item together and in a stable order. A renamed FieldKey must be
            // renamed here too, or the key will not match any column.
            DefaultSortBy = new Dictionary<string, string> { { "WorkOrderSerialNumber", "-" },
                                                             { "WorkOrderItemSequence", "+" },
                                                             { "WorkOrderItemTravelUserID", "+" }
                                                           };

            //AVAILABLE COLUMNS
            FieldDefinitions = new List<DataListFieldDefinition>();
            // This column serves as the row id (IsRowId). Its id column is the travel record's own
            // id, not the user id, so opening a row leads to the travel record. The shown value is
            // the user's name from the auser join, which is null when no user is set on the
            // travel.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelUserID", FieldKey = "WorkOrderItemTravelUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemTravel, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "auser.name", IsRowId = true }); ;
            // The id column is the travel record id, so this quantity links to the same travel
            // record as the row. The Decimal type decides how the value is formatted and filtered.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelRateQuantity", FieldKey = "WorkOrderItemTravelRateQuantity", AType = AyaType.WorkOrderItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.travelratequantity" });
            // Distance is read straight from the travel table as a Decimal. Like the quantity, it
            // links back to the travel record through aworkorderitemtravel.id.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelDistance", FieldKey = "WorkOrderItemTravelDistance", AType = AyaType.WorkOrderItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.distance" });
            // Unlike the other travel columns, the id here is the travel rate id and AType is
            // TravelRate, so the link leads to the rate record and the value is the rate's name
            // from the atravelrate join. It is null when the travel has no rate.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelServiceRateID", FieldKey = "WorkOrderItemTravelServiceRateID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TravelRate, SqlIdColumnName = "aworkorderitemtravel.travelrateid", SqlValueColumnName = "atravelrate.name" });
            // The start and stop dates are DateTime columns on the travel record. They are not
            // derived from any other value.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelStartDate", FieldKey = "WorkOrderItemTravelStartDate", AType = AyaType.WorkOrderItemTravel, UiFieldDataType = UiFieldDataType.DateTime, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.travelstartdate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelStopDate", FieldKey = "WorkOrderItemTravelStopDate", AType = AyaType.WorkOrderItemTravel, UiFieldDataType = UiFieldDataType.DateTime, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.travelstopdate" });
            // This column sets neither SqlIdColumnName nor AType, so it is a plain text value with
            // no link to a record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelDetails", FieldKey = "WorkOrderItemTravelDetails", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitemtravel.traveldetails" });
            // The no-charge quantity is a second Decimal on the travel record, stored apart from
            // the rate quantity above.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelNoChargeQuantity", FieldKey = "WorkOrderItemTravelNoChargeQuantity", AType = AyaType.WorkOrderItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.nochargequantity" });
            // As with the rate column, the id points at the sale tax code, with AType TaxCode, and
            // the shown value is the tax code's name from the ataxcode join.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelTaxRateSaleID", FieldKey = "WorkOrderItemTravelTaxRateSaleID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "aworkorderitemtravel.taxcodesaleid", SqlValueColumnName = "ataxcode.name" });
            // This hidden meta column has no TKey and exposes the raw travel record id.
            // DataListInternalCriteria filters on it by its FieldKey "metawoitemtravelid", so
            // renaming this key without changing that filter would break the travel-only
            // restriction.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metawoitemtravelid", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aworkorderitemtravel.id", SqlValueColumnName = "aworkorderitemtravel.id", IsMeta = true });
            
            
            // The item summary shows the work order item's notes column and links to the item
            // record through aworkorderitem.id.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.notes" }); //WO
            // TKey "Sequence" and FieldKey "WorkOrderItemSequence" differ on purpose. The label
            // uses the shared "Sequence" text, while DefaultColumns and DefaultSortBy refer to the
            // FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "aworkorderitem.id", SqlValueColumnName = "aworkorderitem.sequence" }); //WO
            // Tech notes and tags are plain item columns with no id, so they show as values only.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aworkorderitem.technotes" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aworkorderitem.tags" }); //WO
            // Besides a name, status carries SqlColorColumnName, so the status color is read
            // alongside it. Both come from the aworkorderitemstatus join and are null when the
            // item has no status.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aworkorderitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" }); //WO
            // Priority works like item status: the id, color and name are joined from
            // aworkorderitempriority through the item's priority id.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aworkorderitem.workorderitempriorityid",  SqlColorColumnName= "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" }); //WO
            // Request date and warranty flag come straight from the item row, as DateTime and
            // Bool.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "aworkorderitem.requestdate" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aworkorderitem.warrantyservice" }); //WO
            
            // WorkOrderItem Custom 
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            // This and the other fifteen item custom entries all read the same
            // aworkorderitem.customfields column. Only the FieldKey tells custom1 to custom16
            // apart. None of them can be filtered or sorted, and TKeySection groups their labels
            // under WorkOrderItem.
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
            // The serial number links to the work order through viewworkorder.id. It is the first
            // default sort key.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial" });
            // The customer comes from viewworkorder.customerid through the acustomer join.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The head office is reached through the customer, not the work order, via
            // acustomer.headofficeid. It is null when the customer has none or the work order has
            // no customer.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });//WO
            // Work order status uses the view's laststatusid, joined to aworkorderstatus for both
            // the name and the color.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" }); //WO
            // Work order notes and tags are plain value columns on the view. Their FieldKeys are
            // lower case and differ from their TKeys.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });//WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });//WO
            // Project and contract come from their own left joins on the work order's project and
            // contract ids, so either can be null.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" }); //WO
            // The two reference numbers and the contact name are plain text columns on the view.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });//WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });//WO
            // The service date is one of the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "viewworkorder.servicedate" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "viewworkorder.completebydate" });//WO
            // The invoice number is text and the onsite flag is Bool, both read from the view.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" }); //WO
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "viewworkorder.onsite" }); //WO

            //WORKORDER ADDRESS INFORMATION
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" }); //CALC
            // The postal address columns and the street address columns below are all read from
            // the work order view, not from the customer table.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" }); //CALC
            // The street address set mirrors the postal set above, but reads the view's non-post
            // columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" }); //CALC
            // Latitude and longitude are Decimal, so they can be filtered by number rather than as
            // text.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" }); //CALC
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" }); //CALC
            
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.DateTime, SqlValueColumnName = "viewworkorder.closebydate" });//WO

            // The work order age and the completion duration below name unqualified columns. Each
            // name must match exactly one column among the joined tables for the query to run.
            // Both are read as TimeSpan values.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = "expwoage" });
            // This duration column is not qualified with a table name either, so the same
            // single-match rule applies to it.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = "durationtocompleted" });//XREF from WorkOrder



            // WorkOrder Custom 
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields", TKeySection = "WorkOrder" });
            // Like the item custom fields, this and the other fifteen work order custom entries
            // share viewworkorder.customfields. They are told apart only by FieldKey, cannot be
            // filtered or sorted, and are grouped under the WorkOrder label section.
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

        }//eoc
        /// <summary>
        /// The user id, roles and client criteria are accepted here, but the result does not depend
        /// on them. Every call builds a new list holding one filter, which is applied on top of
        /// whatever the client asked for. The left joins in SQLFrom yield a row for every work
        /// order item, even one with no travel, so this filter is what limits the list to travel
        /// rows.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria){
            var foList = new List<DataListFilterOption>();

            //only return rows that actually have a travel record
            var rateFO = new DataListFilterOption{ Column="metawoitemtravelid"};
            // The filter compares metawoitemtravelid to the "*NULL*" token with "!=", keeping rows
            // with a travel record. For example, a work order whose first item has two travel
            // records and whose second has none joins to three rows. The row from the second item
            // has a null travel id and is dropped, leaving two.
            rateFO.Items.Add(new DataListColumnFilter{value="*NULL*", op="!=" });            
            // The option is added only after its item is in place, so the returned list always
            // holds this one fully set filter.
            foList.Add(rateFO);

            // The caller receives a new list each time, so changing it does not affect later
            // calls.
            return foList;
        }//eom
    }//eoc
}//eons
