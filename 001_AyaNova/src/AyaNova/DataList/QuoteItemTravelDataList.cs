/*
 * Defines a data list with one row per quote item travel record, together with columns from its
 * quote item and its parent quote. The constructor sets the inherited settings that the list
 * processing base works from: the SQL FROM clause with its joins, the roles that may read the
 * list, the default columns and sort order, and the field definitions. Each field definition maps
 * a field key to the SQL columns for its id, its shown value and, for some fields, a color.
 * DataListInternalCriteria adds a fixed filter on the metaquoteitemtravelid column, asking for
 * that id to be non-null. That filter names a field key defined in the constructor, so the two
 * must stay in step.
 */
using AyaNova.Biz;
using AyaNova.Models;
using System.Collections.Generic;
namespace AyaNova.DataList
{
    /// <summary>
    /// The base class holds the settings filled in below. The interface adds the criteria method at
    /// the end of the class, which is applied on top of whatever filters the client sends.
    /// </summary>
    internal class QuoteItemTravelDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// The constructor only assigns settings and runs no query. Every list instance builds the
        /// same FROM clause, roles and field definitions.
        /// </summary>
        public QuoteItemTravelDataList(long translationId)
        {

            // Quote is the parent type here. It also picks the role set used for authorization
            // just below, so travel rows are governed by quote roles rather than by a separate
            // travel role set.
            DefaultListAType = AyaType.Quote;

            // Every join is a left join, so a quote with no customer, project, contract or status
            // still yields rows, and those cells are null. The item and travel joins are
            // one-to-many: a quote with two items, each with three travel entries, gives six rows.
            // An item with no travel gives one row whose travel columns are all null, and the
            // internal criteria below acts on those rows. The user table is joined twice, once as
            // aprepuser for the preparer and once unaliased for the travel user. Field definitions
            // refer to these exact table and alias names, so renaming a join means editing every
            // matching column name.
            SQLFrom = @"from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) left join acontract on (aquote.contractid = acontract.id)left join aquoteitem on aquote.id=aquoteitem.quoteid left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) left join aquoteitemtravel on aquoteitem.id=aquoteitemtravel.quoteitemid left join auser on (aquoteitemtravel.userid=auser.id) left join atravelrate on (aquoteitemtravel.travelrateid=atravelrate.id) left join ataxcode on (aquoteitemtravel.taxcodesaleid=ataxcode.id) ";

            //LIMIT PARENT ACCESS BY USER ROLES
            var role = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
            // AllowedRoles is the bitwise union of two flag sets taken from the quote role set. A
            // user holding a role in either set qualifies.
            AllowedRoles = role.ReadFullRecord | role.Change; //this is column authorization

            //ESSENTIAL
			//Defaults if no state configured
            DefaultColumns = new List<string>() { "QuoteSerialNumber", "WorkOrderItemSequence", "WorkOrderItemSummary", "Customer", "QuoteQuoteRequestDate", "WorkOrderItemTravelUserID", "WorkOrderItemTravelRateQuantity", "WorkOrderItemTravelDistance", "WorkOrderItemTravelServiceRateID" };
			// These keys are FieldKey values, not TKeys. WorkOrderItemSequence matches the field
			// whose TKey is just "Sequence". The "-" and "+" values give the direction for each
			// key, applied in order: highest quote serial first, then item sequence, then travel
			// user, both ascending.
			DefaultSortBy = new Dictionary<string, string> { { "QuoteSerialNumber", "-" }, { "WorkOrderItemSequence", "+" }, { "WorkOrderItemTravelUserID", "+" } };



            //COLUMN DEFINITIONS //WARNING: ORDER OF ADDITION = ORDER SHOWN IN DEFAULT COLUMNS IF NO USERSTATE
            FieldDefinitions = new List<DataListFieldDefinition>();



            //QUOTE ITEM TRAVEL 
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelUserID", FieldKey = "WorkOrderItemTravelUserID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.QuoteItemTravel, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "auser.name", IsRowId = true });
            // Quantity and distance are decimal values read straight from the travel row. Their
            // link id is the travel record itself, like the user column.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelRateQuantity", FieldKey = "WorkOrderItemTravelRateQuantity", AType = AyaType.QuoteItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.travelratequantity" });
            // Distance is stored on the travel row apart from the rate quantity, so the two can
            // differ for the same entry.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelDistance", FieldKey = "WorkOrderItemTravelDistance", AType = AyaType.QuoteItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.distance" });
            // The link type is TravelRate, the id comes from aquoteitemtravel.travelrateid and the
            // name from the atravelrate join. A null rate id leaves this cell empty instead of
            // dropping the row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelServiceRateID", FieldKey = "WorkOrderItemTravelServiceRateID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TravelRate, SqlIdColumnName = "aquoteitemtravel.travelrateid", SqlValueColumnName = "atravelrate.name" });
            // Start and stop dates are separate columns. Nothing here computes a duration from
            // them.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelStartDate", FieldKey = "WorkOrderItemTravelStartDate", AType = AyaType.QuoteItemTravel, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.travelstartdate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelStopDate", FieldKey = "WorkOrderItemTravelStopDate", AType = AyaType.QuoteItemTravel, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.travelstopdate" });
            // With no AType and no SqlIdColumnName, this column shows plain text with no link to
            // open a record. Tech notes, tags and the other bare columns below work the same way.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelDetails", FieldKey = "WorkOrderItemTravelDetails", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquoteitemtravel.traveldetails" });
            // The no-charge quantity is a separate decimal column and is not subtracted from the
            // rate quantity here.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelNoChargeQuantity", FieldKey = "WorkOrderItemTravelNoChargeQuantity", AType = AyaType.QuoteItemTravel, UiFieldDataType = UiFieldDataType.Decimal, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.nochargequantity" });
            // The link here goes to the tax code through taxcodesaleid, not to the travel record.
            // A null tax code gives an empty name through the left join.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTravelTaxRateSaleID", FieldKey = "WorkOrderItemTravelTaxRateSaleID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.TaxCode, SqlIdColumnName = "aquoteitemtravel.taxcodesaleid", SqlValueColumnName = "ataxcode.name" });
            // This hidden meta column carries the travel record id for each row.
            // DataListInternalCriteria filters on the key "metaquoteitemtravelid", so renaming
            // this FieldKey would break that filter.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metaquoteitemtravelid", UiFieldDataType = UiFieldDataType.MetaId, SqlIdColumnName = "aquoteitemtravel.id", SqlValueColumnName = "aquoteitemtravel.id", IsMeta = true });

            //QUOTE ITEM

            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.notes" });
            // TKey and FieldKey differ here. DefaultColumns and DefaultSortBy above use the
            // FieldKey, WorkOrderItemSequence.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.WorkOrderItem, UiFieldDataType = UiFieldDataType.Int, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.sequence" });
            // Tech notes come from the quote item row, so every travel row under the same item
            // repeats the same text.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquoteitem.technotes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aquoteitem.tags" });
            // Status and priority pull a color column as well as a name from their joined tables.
            // An item with no status or priority id gets null for both, because of the left joins.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "aquoteitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "aquoteitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });
            // Item request date is separate from the quote-level request date defined further down
            // under QuoteQuoteRequestDate.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquoteitem.requestdate" });
            // This is a boolean column read directly from the item row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aquoteitem.warrantyservice" });
            //Quote item custom fields
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            // All sixteen item custom fields read the same customfields column. Only the number in
            // the FieldKey tells them apart. They are neither filterable nor sortable, and only
            // these item-level ones set a TKeySection.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquoteitem.customfields", TKeySection = "WorkOrderItem" });


            // This is the hidden meta id for the quote item. Several travel rows under one item
            // share this value.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metaquoteitemid", UiFieldDataType = UiFieldDataType.MetaId, SqlIdColumnName = "aquoteitem.id", SqlValueColumnName = "aquoteitem.id", IsMeta = true });


            //QUOTE

            
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteSerialNumber", FieldKey = "QuoteSerialNumber", AType = AyaType.Quote, UiFieldDataType = UiFieldDataType.Int, SqlIdColumnName = "aquote.id", SqlValueColumnName = "aquote.serial" });
            // The customer id comes from the joined customer table rather than from
            // aquote.customerid. A quote whose customer row is missing therefore gets a null link
            // id and a null name.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            // The head office is reached only through the customer join. A quote with no customer
            // therefore shows no head office.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // The link id comes from the quote's preparedbyid, while the name comes from the
            // aprepuser alias. That alias is what keeps this column apart from the travel user
            // name, which uses the unaliased auser.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuotePreparedByID", FieldKey = "QuotePreparedByID", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.User, SqlIdColumnName = "aquote.preparedbyid", SqlValueColumnName = "aprepuser.name" });
            // Status uses the quote's laststatusid, with name and color taken from the joined
            // quote status table.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteQuoteStatusType", FieldKey = "QuoteQuoteStatusType", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.QuoteStatus, SqlIdColumnName = "aquote.laststatusid", SqlColorColumnName = "aquotestatus.color", SqlValueColumnName = "aquotestatus.name" });
            // The FieldKey and TKey use work order names, but the value is the quote's own notes
            // column.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "aquote.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.customercontactname" });

            // These quote date columns are read as stored. None of them is derived or compared
            // here.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteQuoteRequestDate", FieldKey = "QuoteQuoteRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.requested" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteValidUntilDate", FieldKey = "QuoteValidUntilDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.validuntil" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteDateSubmitted", FieldKey = "QuoteDateSubmitted", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.submitted" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteDateApproved", FieldKey = "QuoteDateApproved", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "aquote.approved" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "QuoteIntroduction", FieldKey = "QuoteIntroduction", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.introduction" });

            // Onsite is a boolean taken from the quote row.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "aquote.onsite" });

            //ADDRESS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postaddress" });
            // The post* fields are the quote's postal address. The block that starts with
            // workorderaddress holds a second, separate address from other quote columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.postcode" });

            // This second address set reads unprefixed quote columns. Its FieldKeys must stay
            // distinct from the post* keys above.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.address" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.country" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "aquote.addresspostal" });
            // Latitude and longitude are typed as decimal, so they take number-style filtering and
            // display.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.latitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "aquote.longitude" });

            //Quote custom fields
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            // The quote custom fields mirror the item ones and read aquote.customfields. Unlike
            // the item custom fields, they set no TKeySection.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aquote.customfields" });



        }//eoc

        /// <summary>
        /// Returns the same single criterion on every call, whatever the user id, roles or client
        /// criteria passed in.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on each call, so nothing returned here is shared between calls.
            List<DataListFilterOption> ret = new List<DataListFilterOption>();
            // The column must match the FieldKey of the hidden travel meta field defined in the
            // constructor.
            var opt = new DataListFilterOption { Column = "metaquoteitemtravelid" };
            // This pairs the "*NULL*" value with the "!=" operator to ask for a non-null travel
            // id. Given the left joins, that drops quotes and items that have no travel record,
            // which would otherwise appear as rows with empty travel columns.
            opt.Items.Add(new DataListColumnFilter { value = "*NULL*", op = "!=" });
            // Only this one criterion is returned, so there are no further internal restrictions
            // beyond it.
            ret.Add(opt);
            return ret;
        }
    }
}
