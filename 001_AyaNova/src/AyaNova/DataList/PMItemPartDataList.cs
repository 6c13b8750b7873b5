/*
 * Defines a list of preventive-maintenance part lines: one row for each part attached to a PM
 * item, shown with the item and the parent PM. The constructor fills inherited settings: the SQL
 * from-clause, the roles allowed to see the list, the default columns and sort, and one field
 * definition per column. Each definition ties a FieldKey to a SQL value column and, where the
 * value links to a record, to an id column and an AyaType. DataListInternalCriteria then adds
 * server-side filters on two meta fields that the constructor defines. Those filters always keep
 * rows that have a part line, and can narrow the rows to a single part when the client asks for
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    /// <summary>
    /// Supplies PM part data to the shared list machinery in DataListProcessingBase, and implements
    /// IDataListInternalCriteria so that filters the user cannot remove are added to every request.
    /// </summary>
    internal class PMItemPartDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Only sets up configuration on the instance and runs no query. The statements are in
        /// order: DefaultListAType is set before the role lookup that reads it, and
        /// FieldDefinitions is created before anything is added to it.
        /// </summary>
        public PMItemPartDataList(long translationId)
        {
            // The role lookup on the next lines reads this value, so it has to be assigned before
            // them.
            DefaultListAType = AyaType.PM;
            //BUILD THE QUERY
            SQLFrom = "from apm left join acustomer on (apm.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (apm.projectid = aproject.id) left join acontract on (apm.contractid = acontract.id)left join apmitem on apm.id=apmitem.pmid left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) left join apmitempart on apmitem.id=apmitempart.pmitemid left join apart on (apmitempart.partid=apart.id) left join apartwarehouse on (apmitempart.partwarehouseid=apartwarehouse.id) left join ataxcode on (apmitempart.taxpartsaleid=ataxcode.id) ";

            // The role set comes from the PM type, not from a part type, so access to this list
            // follows PM permissions.
            AyaNova.Biz.BizRoleSet brs = AyaNova.Biz.BizRoles.GetRoleSet(this.DefaultListAType);
            // Bitwise OR of the two flag sets, so a user holding either the full-read roles or the
            // change roles for PMs may open the list.
            AllowedRoles = brs.ReadFullRecord | brs.Change;

            // Entries are FieldKey values, not TKeys. For example, "WorkOrderItemSequence" is the
            // FieldKey of the definition whose TKey is "Sequence". A renamed FieldKey below has to
            // be renamed here as well.
            DefaultColumns = new List<string>() { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary","WorkOrderItemPartPartID","WorkOrderItemPartQuantity" };

            // Three sort keys in priority order. The PM serial carries "-" while the item sequence
            // and the part carry "+", so the serial sorts in the opposite direction to the other
            // two. Within one PM, the rows then group by item sequence and then by part.
            DefaultSortBy = new Dictionary<string, string>() { { "PMSerialNumber", "-" },{ "WorkOrderItemSequence", "+" },{ "WorkOrderItemPartPartID", "+" } };

            //BUILD THE FieldDefinitions
            FieldDefinitions = new List<DataListFieldDefinition>();

            //FIELDS
            //NOTE: this has repeating identifiers from WorkOrderItemDataList and PMDataList which are the unique identifier for them, but as they are the same columns the ID remains the same

            //-WORKORDER MATERIALS/PARTS---------------------------------

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartPartID", FieldKey = "WorkOrderItemPartPartID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPart, SqlIdColumnName = "apmitempart.id", SqlValueColumnName = "apart.name", IsRowId = true });

            // The id comes from the part line's partwarehouseid while the shown name comes from
            // the joined warehouse, and AType is PartWarehouse. A click on this cell therefore
            // points at the warehouse record rather than at the part line.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartPartWarehouseID", FieldKey = "WorkOrderItemPartPartWarehouseID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.PartWarehouse, SqlIdColumnName = "apmitempart.partwarehouseid", SqlValueColumnName = "apartwarehouse.name" });

            // Has no SqlIdColumnName or AType, so it is a plain numeric value with no linked
            // record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartQuantity", FieldKey = "WorkOrderItemPartQuantity", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apmitempart.quantity" });

            // Read from the part line's own suggestedquantity column, and like quantity it has no
            // linked record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartSuggestedQuantity", FieldKey = "WorkOrderItemPartSuggestedQuantity", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apmitempart.suggestedquantity" });

            // The UPC is read from the joined part, but the id stays the part line's id, so this
            // cell links to the same record as the row id column.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PartUPC", FieldKey = "PartUPC", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPart, SqlIdColumnName = "apmitempart.id", SqlValueColumnName = "apart.upc" });

            // Reads the description stored on the part line itself, not on the part record, and
            // links to the part line.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartDescription", FieldKey = "WorkOrderItemPartDescription", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPart, SqlIdColumnName = "apmitempart.id", SqlValueColumnName = "apmitempart.description" });

            // Despite its key, this value comes from the PM part line's serials column, and it
            // links back to that part line.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PurchaseOrderItemSerialNumbers", FieldKey = "PurchaseOrderItemSerialNumbers", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPart, SqlIdColumnName = "apmitempart.id", SqlValueColumnName = "apmitempart.serials" });

            // Tax code name is reached through the taxpartsaleid join. When the part line has no
            // tax code, the left join leaves the name null.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPartTaxPartSaleID", FieldKey = "WorkOrderItemPartTaxPartSaleID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "apmitempart.taxpartsaleid", SqlValueColumnName = "ataxcode.name" });

            // Meta field carrying the part line's id. DataListInternalCriteria filters on this
            // key, so renaming it breaks that filter.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metawoitempartid", UiFieldDataType = UiFieldDataType.Guid, SqlIdColumnName = "apmitempart.id", SqlValueColumnName = "apmitempart.id", IsMeta = true });

            // Meta field carrying the raw partid of the part line. DataListInternalCriteria
            // compares it with the id the client sends, so the key must stay "metapart".
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapart", UiFieldDataType = UiFieldDataType.Guid, SqlIdColumnName = "apmitempart.partid", SqlValueColumnName = "apmitempart.partid", IsMeta = true });


            //-WORK ORDER ITEM SERVICE---------------------------------

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.PMItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.notes" });

            // TKey "Sequence" differs from FieldKey "WorkOrderItemSequence". The default columns
            // and the default sort use the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.PMItem, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.sequence" });

            // Plain text from the PM item with no link. It sits next to the summary, which reads
            // apmitem.notes and links to the item.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apmitem.technotes" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "apmitem.tags" });

            // Status shows the joined status name, and SqlColorColumnName also supplies that
            // status's colour. Both come from the aworkorderitemstatus join on the item's status
            // id.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "apmitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "apmitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apmitem.requestdate" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apmitem.warrantyservice" });

            // All sixteen item custom fields read the same apmitem.customfields column, and only
            // the numeric suffix of the FieldKey tells them apart. They can be neither filtered
            // nor sorted. TKeySection "WorkOrderItem" is set here, but the PM-level custom fields
            // further down do not set it.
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

            // Meta field with the PM item id. It lets a row be traced to its item even when the
            // item's visible columns are hidden.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.Guid, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.id", IsMeta = true });


            //WORK ORDER-----------------------------------------------

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMSerialNumber", FieldKey = "PMSerialNumber", AType = AyaType.PM, UiFieldDataType = UiFieldDataType.Number, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });

            // Like the other PM date columns that follow, it is a plain value read from apm with
            // no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.stopgeneratingdate" });

            // FieldKey "pmactive" differs from TKey "Active". Filters and column choices use the
            // FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apm.active" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.nextservicedate" });

            // The column named NextWoGenerateDate reads apm.generatedate.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.generatedate" });

            // The id comes from the joined acustomer row, not from apm.customerid, so it is null
            // when no customer row matches.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });

            // Head office is two joins away: PM to customer, then customer's headofficeid. A PM
            // without a customer, or a customer without a head office, leaves this null.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });

            // The key says workordernotes but the value comes from the PM's own notes column, as
            // the other "workorder" keys in this section also read apm columns.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.notes" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "apm.tags" });

            // Project and contract below are linked through their own left joins on apm.projectid
            // and apm.contractid, and they show the joined name.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.internalreferencenumber" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customerreferencenumber" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.customercontactname" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Boolean, SqlValueColumnName = "apm.onsite" });

            // The postal address fields read the PM's own post columns, separate from the delivery
            // address fields that follow.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postaddress" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcity" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postregion" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcountry" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.postcode" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.address" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.city" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.region" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.country" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "apm.addresspostal" });

            // Latitude and longitude are typed Decimal, unlike the text address fields around
            // them.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.latitude" });

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.longitude" });

            // Sixteen PM-level custom fields share apm.customfields the same way the item fields
            // share apmitem.customfields, and these are also neither filterable nor sortable.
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

        }//eoc

        /// <summary>
        /// Return PM items which contain a part of a specific id
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // Built fresh on each call. The first entry is added unconditionally, so every return
            // path below includes it.
            List<DataListFilterOption> retval = new List<DataListFilterOption>();
            //MUST always have the extended meta field not null to show only extended items
            DataListFilterOption rootColumnCriteria = new DataListFilterOption() { Column = "metawoitempartid" };
            // Because every join is a left join, a PM item with no parts still produces a row
            // whose apmitempart.id is null. This criterion on metawoitempartid is what keeps those
            // rows out.
            rootColumnCriteria.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });
            retval.Add(rootColumnCriteria);
            // A null criteria string becomes empty, and each comma-separated piece is trimmed. For
            // example, " 42 , 7 " becomes ["42", "7"], where index 0 is the record id and index 1
            // is the numeric AyaType.
            var criteria = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // With fewer than two pieces, such as null, "" or "42", no part filter is added and
            // only the root criterion is returned. Pieces after the second are ignored.
            if (criteria.Length > 1)
            {
                // The type must come first: a non-integer second piece, such as "42,x", ends the
                // method with just the root criterion.
                if (!int.TryParse(criteria[1], out int atypeId))
                    return retval;
                // The cast accepts any integer, so values that are not AyaType members get through
                // here and are rejected by the comparison that follows.
                var aType = (AyaType)atypeId;
                // Any type other than Part gives back the unfiltered part list, not an empty one.
                if (aType != AyaType.Part)
                    return retval;
                // The id is only checked to be a valid long. For example, "abc,<Part>" returns
                // just the root criterion.
                if (!long.TryParse(criteria[0], out long id))
                    return retval;
                // An id of 0 is treated as "no specific part" and adds no filter.
                if (id == 0)
                    return retval;
                if (aType == AyaType.Part)
                {
                    // Filters on the metapart field, that is, on the part line's partid, so only
                    // PM item lines that use that part remain.
                    DataListFilterOption pRootColumnCriteria = new DataListFilterOption() { Column = "metapart" };
                    // The value passed on is the trimmed text from the client, not the parsed
                    // number. For example, "007" passes the parse as 7, but the filter value stays
                    // "007".
                    pRootColumnCriteria.Items.Add(new DataListColumnFilter() { value = criteria[0], op = "=" });
                    retval.Add(pRootColumnCriteria);
                }
            }
            // Holds one criterion, or two when a valid non-zero part id with the Part type was
            // supplied.
            return retval;
        }

    }//eoc

}//eons
