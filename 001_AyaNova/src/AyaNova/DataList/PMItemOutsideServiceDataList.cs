/*
 * Builds a data list of preventive-maintenance outside-service entries. Each row joins a PM header
 * (apm) with one of its items (apmitem) and one outside-service entry on that item, plus the
 * customer, head office, project, contract, unit, vendors, tax code, item status and item
 * priority, each looked up by id. The constructor fills the inherited settings in one pass: list
 * type, SQL from-clause, allowed roles, default columns and sort, and one field definition per
 * selectable column that maps a FieldKey to the SQL it reads. DataListInternalCriteria then adds a
 * fixed filter on one of those FieldKeys. DefaultColumns, DefaultSortBy and that filter refer to
 * fields only by FieldKey string, so renaming a FieldKey means updating those references too.
 */
using System.Collections.Generic;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    /// <summary>
    /// Implements IDataListInternalCriteria through the DataListInternalCriteria method at the end.
    /// Everything else the class contributes is inherited state from DataListProcessingBase,
    /// assigned once in the constructor.
    /// </summary>
    internal class PMItemOutsideServiceDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// The order of the steps matters only where a later step reads an earlier one.
        /// AllowedRoles is derived from DefaultListAType, so DefaultListAType has to be assigned
        /// before the role lookup.
        /// </summary>
        public PMItemOutsideServiceDataList(long translationId)
        {
            // PM is the list's default type and is also the key for the role lookup below. Row
            // identity is set separately by the Unit field, which uses the outside-service id.
            DefaultListAType = AyaType.PM;
            
            // Every join is a left join, so the row count follows the one-to-many chain from PM to
            // items to outside-service entries. For example, a PM with two items, the first
            // holding three outside-service entries and the second none, yields four rows. Three
            // carry outside-service data, and one has null apmitemoutsideservice, aunit, vendor
            // and tax-code columns. A PM with no items still yields one row, with every item-level
            // and outside-service column null.
            SQLFrom = "from apm "
          + "left join acustomer on (apm.customerid = acustomer.id) "
          + "left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) "
          + "left join aproject on (apm.projectid = aproject.id) "
          + "left join acontract on (apm.contractid = acontract.id)"
          + "left join apmitem on apm.id=apmitem.pmid "
          + "left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) "
          + "left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) "
          + "left join apmitemoutsideservice on apmitem.id=apmitemoutsideservice.pmitemid "
          + "left join aunit on (apmitemoutsideservice.unitid=aunit.id) "
          + "left join avendor as vendto on (apmitemoutsideservice.vendorsenttoid=vendto.id) "
          + "left join avendor as vendvia on (apmitemoutsideservice.vendorsentviaid=vendvia.id) "
          + "left join ataxcode on (apmitemoutsideservice.taxcodeid=ataxcode.id) "
          
;

            // The role set for PM exposes ReadFullRecord and Change as role flag values, which are
            // combined on the next line.
            var p = BizRoles.GetRoleSet(DefaultListAType);
            // A bitwise OR of the two flag values gives their union. A role that appears in either
            // the full-read set or the change set for PM is therefore included in AllowedRoles.
            AllowedRoles = p.ReadFullRecord | p.Change;

            // Every entry is a FieldKey defined below. Of the eleven, five come from the
            // outside-service entry, two from the item, three from the PM header and one from the
            // customer. WorkOrderItemOutsideServiceVendorSentToID shows the vendor name, not a
            // number, because its value column is vendto.name.
            DefaultColumns = new List<string>() {"PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemOutsideServiceUnit", "WorkOrderItemOutsideServiceVendorSentToID", "WorkOrderItemOutsideServiceDateSent", "WorkOrderItemOutsideServiceDateETA", "WorkOrderItemOutsideServiceDateReturned" };
            // Keys are FieldKeys paired with "-" or "+" markers. If applied in the listed order,
            // rows of one PM stay together, ordered by item sequence and then by date sent. The PM
            // serial is the only key with "-".
            DefaultSortBy = new Dictionary<string, string>() { { "PMSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemOutsideServiceDateSent", "+" } };
            // A new list is created for each instance, so definitions added here are never shared
            // with another instance.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // This is the only definition with IsRowId set, making it the row identity. Its
            // SqlIdColumnName is apmitemoutsideservice.id, not aunit.id, so the id attached to
            // each row is the outside-service entry while the visible value is the unit serial
            // from aunit. AType PMItemOutsideService matches that id.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Unit",
                FieldKey = "WorkOrderItemOutsideServiceUnit",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.PMItemOutsideService,
                SqlIdColumnName = "apmitemoutsideservice.id",
                SqlValueColumnName = "aunit.serial",
                IsRowId = true
            });

            // Reads vendto.name, the alias SQLFrom gives to the avendor join on vendorsenttoid.
            // The sent-via field next uses vendvia for the second join on the same table. The two
            // aliases are needed because avendor is joined twice, so each definition must name its
            // alias rather than avendor. The FieldKey ends in ID, but the value is the vendor name
            // and the id sits in SqlIdColumnName with AType Vendor.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceVendorSentToID",
                FieldKey = "WorkOrderItemOutsideServiceVendorSentToID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "apmitemoutsideservice.vendorsenttoid",
                SqlValueColumnName = "vendto.name"
            });

            // Same shape as the sent-to field but bound to the vendvia alias and vendorsentviaid.
            // Swapping the aliases between the two definitions would pair one vendor's name with
            // the other vendor's id.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceVendorSentViaID",
                FieldKey = "WorkOrderItemOutsideServiceVendorSentViaID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "apmitemoutsideservice.vendorsentviaid",
                SqlValueColumnName = "vendvia.name"
            });

            // RMA number and tracking number have no SqlIdColumnName or AType. They carry a bare
            // text value with no id linking them to another record.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceRMANumber",
                FieldKey = "WorkOrderItemOutsideServiceRMANumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = 
                    "apmitemoutsideservice.rmanumber"
            });

            // Null on rows built from an item with no outside-service entry, like every
            // apmitemoutsideservice column.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceTrackingNumber",
                FieldKey = "WorkOrderItemOutsideServiceTrackingNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = 
                    "apmitemoutsideservice.trackingnumber"
            });

            // The first of three outside-service dates (sent, ETA, returned), all typed Date. The
            // date sent also appears in DefaultColumns and is the last key in DefaultSortBy.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceDateSent",
                FieldKey = "WorkOrderItemOutsideServiceDateSent",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apmitemoutsideservice.SentDate"
            });

            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceDateETA",
                FieldKey = "WorkOrderItemOutsideServiceDateETA",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apmitemoutsideservice.etadate"
            });

            // The returned date is null on rows the left join produces without an outside-service
            // entry, as well as wherever the column itself holds no value.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceDateReturned",
                FieldKey = "WorkOrderItemOutsideServiceDateReturned",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apmitemoutsideservice.returndate"
            });

            // Free-text notes of the outside-service entry, with no id attached.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemOutsideServiceNotes",
                FieldKey = "WorkOrderItemOutsideServiceNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apmitemoutsideservice.notes"
            });

            // TKey "Tax" differs from FieldKey "WorkOrderItemOutsideServiceTaxCode", as with Unit
            // and Sequence. DefaultColumns, DefaultSortBy and the internal criterion use FieldKey
            // values only. The id comes from the foreign key on the outside-service row and the
            // name from the ataxcode join.
            FieldDefinitions.Add( new DataListFieldDefinition
            {            
                TKey = "Tax",
                FieldKey = "WorkOrderItemOutsideServiceTaxCode",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.TaxCode,
                SqlIdColumnName = "apmitemoutsideservice.taxcodeid",
                SqlValueColumnName = "ataxcode.name"            
            });

            //META OBJECTS SPECIALS
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                FieldKey = "metawoitemoutsideserviceid",
                UiFieldDataType = UiFieldDataType.Link,
                SqlIdColumnName = "apmitemoutsideservice.id",
                SqlValueColumnName = "apmitemoutsideservice.id",
                IsMeta = true
            });
            //END META OBJECTS SPECIALS

            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary", 
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.notes"
            });

            // The meta field metawoitemoutsideserviceid above has no TKey and exposes
            // apmitemoutsideservice.id as both id and value; DataListInternalCriteria filters on
            // that FieldKey. Summary and Sequence both take apmitem.id as their id with AType
            // WorkOrderItem. Sequence is numeric and is the second sort key by default.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence", 
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Numeric,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.sequence"
            });

            // Item tech notes are text only, with no id or type attached.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",                
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apmitem.technotes"
            });

            // Item tags come from apmitem.tags. The PM header's own tags are a separate field
            // further down, keyed workordertags.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",                
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apmitem.tags"
            });

            // Status carries three columns: the id from the item, and the name and color from the
            // joined aworkorderitemstatus row. All three are null when the item has no status or
            // the PM has no items.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text, 
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "apmitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color", 
                SqlValueColumnName = "aworkorderitemstatus.name",
            });

            // Priority mirrors status, with its own join to aworkorderitempriority supplying the
            // name and the color column.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text, 
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "apmitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color", 
                SqlValueColumnName = "aworkorderitempriority.name",
            });    

            // Item request date, read straight from apmitem without a join.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apmitem.requestdate"
            });

            // Boolean read from apmitem.warrantyservice; null on rows for a PM with no items.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",                
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apmitem.warrantyservice"
            });

            // Sixteen item custom fields follow, and all of them read the same column,
            // apmitem.customfields. Only TKey and FieldKey (workorderitemcustom1 to
            // workorderitemcustom16) tell them apart. Each is marked not filterable and not
            // sortable. Only these carry TKeySection WorkOrderItem, while the PM-level custom
            // fields further down have none.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom1",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom1",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom2",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom2",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom3",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom3",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom4",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom4",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom5",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom5",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom6",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom6",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom7",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom7",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom8",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom8",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom9",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom9",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom10",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom10",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom11",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom11",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom12",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom12",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom13",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom13",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom14",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom14",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom15",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom15",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            // The last item custom field. The metapmitemid meta field that follows exposes
            // apmitem.id as both id and value, the same way the outside-service meta field exposes
            // its id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemCustom16",
                TKeySection = "WorkOrderItem",
                FieldKey = "workorderitemcustom16",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apmitem.customfields"
                

            });

            //END CUSTOM FIELDS



            //META OBJECTS SPECIALS
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                FieldKey = "metapmitemid",
                UiFieldDataType = UiFieldDataType.Link,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.id",
                IsMeta = true,
            });
            //END META OBJECTS SPECIALS



            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "PMSerialNumber",
                FieldKey = "PMSerialNumber",
                AType = AyaType.PM,
                UiFieldDataType = UiFieldDataType.Numeric,
                SqlIdColumnName = "apm.id",
                SqlValueColumnName = "apm.serial"
            });

            // PMSerialNumber above it is numeric, with id apm.id and AType PM, and is the first
            // default column and sort key. The stop-generating date is read from the PM header, so
            // it repeats on every row of that PM.
            FieldDefinitions.Add( new DataListFieldDefinition 
            {
                TKey = "PMStopGeneratingDate",
                FieldKey = "PMStopGeneratingDate", 
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.stopgeneratingdate"
            });

            // FieldKey pmactive is lower case while TKey is Active. The value is the header's
            // active flag, repeated across all rows of one PM.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "pmactive", 
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apm.active"
            });

            // Next service date comes from the PM header and is one of the default columns.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "PMNextServiceDate",
                FieldKey = "PMNextServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.nextservicedate"
            });

            // FieldKey PMNextWoGenerateDate reads apm.generatedate. It is a default column, like
            // the next service date.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "PMNextWoGenerateDate",
                FieldKey = "PMNextWoGenerateDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.generatedate"
            });


            // The id is taken from acustomer.id rather than apm.customerid. Both id and name come
            // back null when the join finds no customer row for the PM's customerid.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Customer",
                FieldKey = "Customer",
                AType = AyaType.Customer,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });        


            // The head office hangs off the customer, not the PM, through acustomer.headofficeid.
            // It is null when the customer is missing or has no head office.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice", 
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });        


            // From here, PM header fields keep workorder-prefixed FieldKeys and TKeys while
            // reading apm columns. This one reads apm.notes under the key workordernotes.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.notes"
            });

            // Header tags from apm.tags, distinct from the item tags field WorkOrderItemTags.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apm.tags"
            });    
            



            // The project id and name both come from the aproject join on apm.projectid, so both
            // are null when no project row matches.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                FieldKey = "Project", 
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });

            // The contract is resolved the same way as the project, through the acontract join on
            // apm.contractid.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "Contract", 
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });


            // Internal reference number, plain text from the PM header.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.internalreferencenumber"
            });

            // Customer reference number, plain text from the PM header.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customerreferencenumber"
            });


            // Customer contact name is stored on the PM itself, not looked up from the customer
            // join.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customercontactname"
            });

            // Boolean onsite flag from the PM header.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite", 
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apm.onsite"
            });

            //Post Address
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postaddress"
            });

            // Postal address fields use workorderpost-prefixed FieldKeys and read apm.post*
            // columns. The street address set below uses workorder-prefixed keys without "post".
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcity"
            });

            // Region of the postal address, read from apm.postregion under FieldKey
            // workorderpostregion.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postregion"
            });

            // Country of the postal address.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcountry"
            });

            // Postal code of the postal address, keyed workorderpostcode. The street address's
            // code has its own key, workorderaddresspostal.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcode"
            });            

            //Address
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.address"
            });

            // City of the street address, apm.city.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressCity",
                FieldKey = "workordercity", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.city"
            });

            // Region of the street address, apm.region.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.region"
            });

            // Country of the street address, apm.country.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.country"
            });

            // Code of the street address, apm.addresspostal.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal", 
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.addresspostal"
            });

            // Latitude and longitude are the only Location-typed fields in the list. Each reads
            // its own apm column.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude", 
                UiFieldDataType = UiFieldDataType.Location,
                SqlValueColumnName = "apm.latitude"
            });

            // Longitude, paired with the latitude field above.
            FieldDefinitions.Add( new DataListFieldDefinition
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude", 
                UiFieldDataType = UiFieldDataType.Location,
                SqlValueColumnName = "apm.longitude"
            });
            

            // Sixteen PM-level custom fields follow, all reading apm.customfields and differing
            // only in TKey and FieldKey (workordercustom1 to workordercustom16). Like the item
            // custom fields, each is neither filterable nor sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom1",            
                FieldKey = "workordercustom1",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom2",            
                FieldKey = "workordercustom2",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom3",            
                FieldKey = "workordercustom3",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom4",            
                FieldKey = "workordercustom4",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom5",            
                FieldKey = "workordercustom5",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom6",            
                FieldKey = "workordercustom6",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom7",            
                FieldKey = "workordercustom7",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom8",            
                FieldKey = "workordercustom8",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom9",            
                FieldKey = "workordercustom9",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom10",            
                FieldKey = "workordercustom10",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom11",            
                FieldKey = "workordercustom11",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom12",            
                FieldKey = "workordercustom12",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom13",            
                FieldKey = "workordercustom13",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom14",            
                FieldKey = "workordercustom14",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom15",            
                FieldKey = "workordercustom15",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            


            // The last PM-level custom field ends the constructor. There are sixteen at PM level
            // and sixteen at item level, in two separate JSON-free blocks keyed by number.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustom16",            
                FieldKey = "workordercustom16",
                IsCustomField=true,
                IsFilterable=false,
                IsSortable=false,
                SqlValueColumnName = "apm.customfields"
                
            });
            //END CUSTOM FIELDS
        }



        /// <summary>
        /// Builds the list's built-in criterion and returns a one-entry list whatever the arguments
        /// are. The criterion names its column by string, so it works only while a field definition
        /// carries the FieldKey metawoitemoutsideserviceid.
        /// </summary>
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AyaNova.Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on every call, so changes one caller makes to the result do not
            // reach another call.
            List<AyaNova.Models.DataListFilterOption> retval = new List<AyaNova.Models.DataListFilterOption>();

            // Targets the meta field whose id and value are both apmitemoutsideservice.id, which
            // is defined with IsMeta and no TKey.
            var by_wo = new AyaNova.Models.DataListFilterOption() { Column = "metawoitemoutsideserviceid" };
            // The single column filter pairs op "!=" with the token *NULL*. Through the left
            // joins, apmitemoutsideservice.id is null on exactly the rows built from a PM with no
            // items or an item with no outside-service entry. For example, in the four-row case of
            // one PM with two items, it is the fourth row, and this is the column the filter is
            // set against.
            by_wo.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = "*NULL*", op = "!=" });
            // The option is added after its item, so the returned entry already holds its one
            // filter.
            retval.Add(by_wo);
            // Returns the list holding that single filter option.
            return retval;
           
        }

    }
}
