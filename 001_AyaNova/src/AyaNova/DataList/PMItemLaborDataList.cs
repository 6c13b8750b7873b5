/*
 * Defines a flat, read-only list where each row pairs one preventive maintenance (PM) record with
 * one of its items and one labor entry on that item. The constructor fills the base class
 * settings: the SQL FROM clause, the allowed roles, the default columns and sort, and one field
 * definition per selectable column. Each field definition maps a FieldKey to SQL value and id
 * columns from that FROM clause. DataListInternalCriteria then adds server-side filters by
 * FieldKey: every call adds a labor-id-not-null filter, and it adds a user filter only when the
 * client criteria names a user. The meta fields metawoitemlaborid and metauser exist for those
 * filters, so their keys must stay in step with the filter code.
 */
using System;
using System.Collections.Generic;
using AyaNova.Models;
using AyaNova.Biz;
using System.Linq;
namespace AyaNova.DataList
{
  /// <summary>
  /// Supplies both the list definition, through the base class properties, and extra server-side
  /// filters, through the internal-criteria interface. Rows come from PM, item and labor tables, so
  /// a single PM appears once per labor entry.
  /// </summary>
  internal class PMItemLaborDataList : DataListProcessingBase, IDataListInternalCriteria
  {
    #region construct
    /// <summary>
    /// Sets every base class property the list needs. Field definitions are keyed by FieldKey, and
    /// DefaultColumns, DefaultSortBy and the internal filters refer to them by that key.
    /// </summary>
    public PMItemLaborDataList(long translationId)
    {
      // The default type is PM rather than the labor type, so list permissions below come from the
      // PM role set.
      DefaultListAType = AyaType.PM;
       // All joins are LEFT joins, so a PM with no items, or an item with no labor, still produces
       // a row with null labor columns; DataListInternalCriteria removes those rows. One PM with 3
       // items of 2 labor entries each gives 6 rows, each repeating the PM and customer columns.
       // Each fragment ends with a space or a closing parenthesis so the concatenated SQL stays
       // tokenised; keep that when adding joins, and add a join here before any field references
       // its table.
       SQLFrom =
        "from apm "+
        "left join acustomer on (apm.customerid = acustomer.id) " +
        "left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) " +
        "left join aproject on (apm.projectid = aproject.id) " +
        "left join acontract on (apm.contractid = acontract.id)" +
        //ITEM
        "left join apmitem on apm.id=apmitem.pmid " +
        "left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) " +
        "left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) " +
       	//LABOR
        "left join apmitemlabor on apmitem.id=apmitemlabor.pmitemid " +
        "left join auser on (apmitemlabor.userid=auser.id) " +
        "left join aservicerate on (apmitemlabor.servicerateid=aservicerate.id) " +
        "left join ataxcode on (apmitemlabor.taxcodesaleid=ataxcode.id) "
        ;
      // The role set is looked up for the PM type set just above, so it must be assigned after
      // DefaultListAType.
      var rs = BizRoles.GetRoleSet(DefaultListAType);
      // The two role flags are OR-ed, so a user holding either the full-record read roles or the
      // change roles for PM may open this list.
      AllowedRoles = rs.ReadFullRecord | rs.Change;

      // Each entry must equal a FieldKey defined below, not a TKey. For example the item sequence
      // column is listed as "WorkOrderItemSequence", although its TKey is "Sequence".
      DefaultColumns = new List<string>() { "PMSerialNumber", "Customer", "PMNextServiceDate","PMNextWoGenerateDate","WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemLaborUserID", "WorkOrderItemLaborServiceRateQuantity", "WorkOrderItemLaborServiceRateID" };
      // Sorts by PM serial with "-" first, then by item sequence and labor user with "+". The
      // labor rows of one PM therefore stay grouped by item and then by technician.
      DefaultSortBy = new Dictionary<string, string>() { { "PMSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemLaborUserID", "+" } };
      // The first definition added, the labor user name, is the only one marked IsRowId. Its id
      // column is apmitemlabor.id, so each row's identity is the labor record even though the row
      // also carries PM and item data.
      FieldDefinitions = new List<DataListFieldDefinition>();


      //LABOR FIELDS
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborUserID",
        FieldKey = "WorkOrderItemLaborUserID",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.PMItemLabor,
        SqlIdColumnName = "apmitemlabor.id",
        SqlValueColumnName = "auser.name",
        IsRowId = true
      });
      // Quantity carries the labor row id as its id column and the PMItemLabor type, the same as
      // the user column, so it links back to the same labor record.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborServiceRateQuantity",
        FieldKey = "WorkOrderItemLaborServiceRateQuantity",
        AType = AyaType.PMItemLabor,
        UiFieldDataType = UiFieldDataType.Decimal,
        SqlIdColumnName = "apmitemlabor.id",
        SqlValueColumnName = "apmitemlabor.serviceratequantity"
      });
      // Unlike the other labor columns, the id column here is the service rate foreign key and the
      // type is ServiceRate. The shown value is the rate name from the aservicerate join, and the
      // id points at the rate record, not at the labor row.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborServiceRateID",
        FieldKey = "WorkOrderItemLaborServiceRateID",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.ServiceRate,
        SqlIdColumnName = "apmitemlabor.servicerateid",
        SqlValueColumnName = "aservicerate.name"
      });
      // Start and stop dates both link to the labor row, so either one can identify the labor
      // record for that row.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborServiceStartDate",
        FieldKey = "WorkOrderItemLaborServiceStartDate",
        AType = AyaType.PMItemLabor,
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlIdColumnName = "apmitemlabor.id",
        SqlValueColumnName = "apmitemlabor.servicestartdate"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborServiceStopDate",
        FieldKey = "WorkOrderItemLaborServiceStopDate",
        AType = AyaType.PMItemLabor,
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlIdColumnName = "apmitemlabor.id",
        SqlValueColumnName = "apmitemlabor.servicestopdate"
      });
      // With no AType or SqlIdColumnName, this column is a plain value and carries no link to a
      // record.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborServiceDetails",
        FieldKey = "WorkOrderItemLaborServiceDetails",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apmitemlabor.servicedetails"
      });
      // The no-charge quantity sits beside the service rate quantity as a separate decimal on the
      // same labor row.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborNoChargeQuantity",
        FieldKey = "WorkOrderItemLaborNoChargeQuantity",
        AType = AyaType.PMItemLabor,
        UiFieldDataType = UiFieldDataType.Decimal,
        SqlIdColumnName = "apmitemlabor.id",
        SqlValueColumnName = "apmitemlabor.nochargequantity"
      });
      // Shows the sale tax code name from the ataxcode join. The id is the labor row's
      // taxcodesaleid, so the link opens the tax code and not the labor record.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemLaborTaxRateSaleID",
        FieldKey = "WorkOrderItemLaborTaxRateSaleID",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.TaxCode,
        SqlIdColumnName = "apmitemlabor.taxcodesaleid",
        SqlValueColumnName = "ataxcode.name"
      });
      // A hidden meta field whose key DataListInternalCriteria uses for its not-null filter.
      // Renaming this FieldKey would leave that filter pointing at no field.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
          FieldKey = "metawoitemlaborid",
          UiFieldDataType = UiFieldDataType.InternalId,
          SqlIdColumnName = "apmitemlabor.id",
          SqlValueColumnName = "apmitemlabor.id",
          IsMeta = true
      });
      // A hidden meta field exposing the raw labor user id. DataListInternalCriteria matches it
      // against the id from the client criteria when restricting the list to one user's labor.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
          FieldKey = "metauser",
          UiFieldDataType = UiFieldDataType.InternalId,
          SqlIdColumnName = "apmitemlabor.userid",
          SqlValueColumnName = "apmitemlabor.userid",
          IsMeta = true
      });

      //ITEM FIELDS
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemSummary",
        FieldKey = "WorkOrderItemSummary",
        AType = AyaType.PMItem,
        UiFieldDataType = UiFieldDataType.Text,
        SqlIdColumnName = "apmitem.id",
        SqlValueColumnName = "apmitem.notes"
      });
      
      // The TKey "Sequence" differs from the FieldKey. Default columns and sorting use the
      // FieldKey "WorkOrderItemSequence", and the TKey only chooses the translated heading.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "Sequence",
        FieldKey = "WorkOrderItemSequence",
        AType = AyaType.PMItem,
        UiFieldDataType = UiFieldDataType.Integer,
        SqlIdColumnName = "apmitem.id",
        SqlValueColumnName = "apmitem.sequence"
      });
      // Tech notes are plain text with no link, like the item tags and request date below.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemTechNotes",
        FieldKey = "WorkOrderItemTechNotes",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apmitem.technotes"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemTags",
        FieldKey = "WorkOrderItemTags",
        UiFieldDataType = UiFieldDataType.Tags,
        SqlValueColumnName = "apmitem.tags"
      });
      // Besides the status name, SqlColorColumnName pulls the status color from the joined status
      // table. The id column is the item's status foreign key, so the link opens the status
      // record.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemWorkOrderStatusID",
        FieldKey = "WorkOrderItemWorkOrderStatusID",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.WorkOrderItemStatus,
        SqlIdColumnName = "apmitem.workorderitemstatusid",
        SqlColorColumnName = "aworkorderitemstatus.color",
        SqlValueColumnName = "aworkorderitemstatus.name"
      });
      // Works the same way as the status column, but reads name and color from the priority table
      // through the item's priority foreign key.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemPriorityID",
        FieldKey = "WorkOrderItemPriorityID",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.WorkOrderItemPriority,
        SqlIdColumnName = "apmitem.workorderitempriorityid",
        SqlColorColumnName = "aworkorderitempriority.color",
        SqlValueColumnName = "aworkorderitempriority.name"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemRequestDate",
        FieldKey = "WorkOrderItemRequestDate",
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlValueColumnName = "apmitem.requestdate"
      });
      // A Bool column read directly from the item row, with no join needed.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderItemWarrantyService",
        FieldKey = "WorkOrderItemWarrantyService",
        UiFieldDataType = UiFieldDataType.Bool,
        SqlValueColumnName = "apmitem.warrantyservice"
      });
      // All sixteen item custom fields read the same apmitem.customfields column and differ only
      // by FieldKey. They cannot be filtered or sorted, and TKeySection "WorkOrderItem" keeps
      // their headings apart from the PM custom fields further down.
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = @"workorderitemcustom1", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = @"workorderitemcustom2", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = @"workorderitemcustom3", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = @"workorderitemcustom4", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = @"workorderitemcustom5", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = @"workorderitemcustom6", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = @"workorderitemcustom7", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = @"workorderitemcustom8", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = @"workorderitemcustom9", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = @"workorderitemcustom10", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = @"workorderitemcustom11", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = @"workorderitemcustom12", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = @"workorderitemcustom13", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = @"workorderitemcustom14", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = @"workorderitemcustom15", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = @"workorderitemcustom16", TKeySection = "WorkOrderItem", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields" });
      // A hidden meta field carrying the item id, alongside the hidden labor and user id fields
      // above.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
          FieldKey = "metapmitemid",
          UiFieldDataType = UiFieldDataType.InternalId,
          SqlIdColumnName = "apmitem.id",
          SqlValueColumnName = "apmitem.id",
          IsMeta = true
      });



      //PM FIELDS
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "PMSerialNumber",
        FieldKey = "PMSerialNumber",
        AType = AyaType.PM,
        UiFieldDataType = UiFieldDataType.Integer,
        SqlIdColumnName = "apm.id",
        SqlValueColumnName = "apm.serial"
      });
      // PM-level fields read apm columns directly or through the customer, head office, project
      // and contract joins.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "PMStopGeneratingDate",
        FieldKey = "PMStopGeneratingDate",
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlValueColumnName = "apm.stopgeneratingdate"
      });
      // The TKey "Active" is generic, while the FieldKey "pmactive" is the name other settings use
      // for this PM flag.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "Active",
        FieldKey = "pmactive",
        UiFieldDataType = UiFieldDataType.Bool,
        SqlValueColumnName = "apm.active"
      });
      // The next service date and the generate date below are separate apm columns. The generate
      // date is exposed under the key PMNextWoGenerateDate.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "PMNextServiceDate",
        FieldKey = "PMNextServiceDate",
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlValueColumnName = "apm.nextservicedate"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "PMNextWoGenerateDate",
        FieldKey = "PMNextWoGenerateDate",
        UiFieldDataType = UiFieldDataType.DateTime,
        SqlValueColumnName = "apm.generatedate"
      });
      // The customer comes from apm.customerid through the acustomer join. A PM without a customer
      // gives a null name and id.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        FieldKey = "Customer",
        TKey = "Customer",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.Customer,
        SqlIdColumnName = "acustomer.id",
        SqlValueColumnName = "acustomer.name"
      });
      // Reached in two steps, PM to customer to head office. It is null when either the customer
      // or its head office link is missing.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "HeadOffice",
        FieldKey = "workorderheadoffice",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.HeadOffice,
        SqlIdColumnName = "aheadoffice.id",
        SqlValueColumnName = "aheadoffice.name"

      });
      // Several PM columns use FieldKeys beginning with "workorder" while reading apm columns.
      // Settings refer to the FieldKey, so those keys must stay as written.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderSummary",
        FieldKey = "workordernotes",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.notes"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "Tags",
        FieldKey = "workordertags",
        UiFieldDataType = UiFieldDataType.Tags,
        SqlValueColumnName = "apm.tags"
      });
      // The project is joined directly from apm.projectid and links to the project record by
      // aproject.id.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        FieldKey = "Project",
        TKey = "Project",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.Project,
        SqlIdColumnName = "aproject.id",
        SqlValueColumnName = "aproject.name"
      });
      // The contract is joined directly from apm.contractid and links to the contract record by
      // acontract.id.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "Contract",
        FieldKey = "Contract",
        UiFieldDataType = UiFieldDataType.Text,
        AType = AyaType.Contract,
        SqlIdColumnName = "acontract.id",
        SqlValueColumnName = "acontract.name"
      });
      // The reference numbers and contact name are plain text values on the PM row, with no link.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderInternalReferenceNumber",
        FieldKey = "WorkOrderInternalReferenceNumber",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.internalreferencenumber"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderCustomerReferenceNumber",
        FieldKey = "WorkOrderCustomerReferenceNumber",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.customerreferencenumber"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderCustomerContactName",
        FieldKey = "WorkOrderCustomerContactName",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.customercontactname"
      });
      // The onsite flag is a Bool read straight from apm.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "WorkOrderOnsite",
        FieldKey = "WorkOrderOnsite",
        UiFieldDataType = UiFieldDataType.Bool,
        SqlValueColumnName = "apm.onsite"
      });
      // These five keys map the postal address columns of the PM.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostalDeliveryAddress",
        FieldKey = "workorderpostaddress",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.postaddress"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostalCity",
        FieldKey = "workorderpostcity",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.postcity"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostalStateProv",
        FieldKey = "workorderpostregion",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.postregion"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostalCountry",
        FieldKey = "workorderpostcountry",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.postcountry"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostalPostal",
        FieldKey = "workorderpostcode",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.postcode"
      });
      // These five keys map the physical address columns of the PM, separate from the postal set
      // above.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressDeliveryAddress",
        FieldKey = "workorderaddress",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.address"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressCity",
        FieldKey = "workordercity",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.city"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressStateProv",
        FieldKey = "workorderregion",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.region"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressCountry",
        FieldKey = "workordercountry",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.country"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressPostal",
        FieldKey = "workorderaddresspostal",
        UiFieldDataType = UiFieldDataType.Text,
        SqlValueColumnName = "apm.addresspostal"
      });
      // Latitude and longitude are Decimal types, so they filter and sort as numbers, not text.
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressLatitude",
        FieldKey = "workorderlatitude",
        UiFieldDataType = UiFieldDataType.Decimal,
        SqlValueColumnName = "apm.latitude"
      });
      FieldDefinitions.Add(new DataListFieldDefinition()
      {
        TKey = "AddressLongitude",
        FieldKey = "workorderlongitude",
        UiFieldDataType = UiFieldDataType.Decimal,
        SqlValueColumnName = "apm.longitude"
      });
      // The sixteen PM custom fields all read apm.customfields. Unlike the item custom fields,
      // they set no TKeySection.
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = @"workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = @"workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = @"workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = @"workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = @"workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = @"workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = @"workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = @"workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = @"workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = @"workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = @"workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = @"workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = @"workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = @"workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = @"workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
      FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = @"workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });



    }
    #endregion

    //--------------------------------------------------------------
    public System.Collections.Generic.List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
    {
      //Add this predefined criteria to the server side so this return all only with labor data 
      //and allows overriding any standard filter defs etc
      var ret = new List<DataListFilterOption>();

      //Ensures not null:
      var s = clientCriteria ?? "";

      // Splits the criteria on commas and trims each part, giving [id, type] for input such as
      // "42, 3". Empty or null criteria yields a single empty element, so the length check below
      // returns with only the not-null filter.
      var s1 = (from z in s.Split(',') select z.Trim()).ToArray();
      //NOTES
      /*
        the labor id can't be null, so it should always be there as long as it's always in the 
        from SQL clause
        There is no need to parse the clientcriteria other than as needed due to filter on user

      */

      //main filter is it must not be null
      var f1 = new DataListFilterOption() { Column = "metawoitemlaborid" };
      // The "*NULL*" value with "!=" requires a labor id. This drops the rows the LEFT joins
      // produce for PMs or items that have no labor.
      f1.Items.Add(new DataListColumnFilter() { value = "*NULL*", op = "!=" });
      // The not-null filter is added before any early return, so every call returns at least this
      // one filter.
      ret.Add(f1);

      //Now we check out additional criteria to see if it's a user's labor

      //Ensure there is additional criteria provided or just return no other filters
      if (s1.Length < 2)
        return ret;


      //get type
      if (!Int32.TryParse(s1[1], out int iType))
        return ret;

      //must be user
      var filterType = (AyaType)iType;
      // Any type other than User ends here, so other types such as customer never narrow the list.
      if (filterType != AyaType.User)
        return ret;

      //Get the id
      if (!Int64.TryParse(s1[0], out long _criteriaId))
        return ret;

      //must be a non zero id
      if (_criteriaId == 0)
        return ret;

      if (filterType == AyaType.User)
      {
        // Filters on the hidden metauser field using the trimmed id text. For "42,<user type>",
        // rows are kept only where apmitemlabor.userid = 42. The Int64 parse and non-zero check
        // above ensure only numeric, non-zero text gets here.
        var f2 = new DataListFilterOption() { Column = "metauser" };
        f2.Items.Add(new DataListColumnFilter() { value = s1[0], op = "=" });
        ret.Add(f2);
      }

      // Returns one filter, or two when a valid non-zero user id and the User type were given.
      return ret;
    }
    //--------------------------------------------------------------

  }
}
