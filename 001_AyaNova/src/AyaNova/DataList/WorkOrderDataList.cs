/*
 * Configures the work order data list and builds its optional internal filter. The constructor
 * sets a query over viewworkorder, left-joined to status, customer, head office, project,
 * contract, preventive maintenance and quote tables, and maps their columns to field definitions.
 * The definitions include linked fields that carry an id column and an object type, plain value
 * fields, custom fields, and two meta id fields. DataListInternalCriteria parses a client string
 * of the form "id,type" and, for a customer or project, returns an equality filter on the matching
 * meta field. Any other input produces an empty criteria list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.DataList;


namespace AyaNova.DataList
{
    //Define the list
    internal class WorkOrderDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// The constructor only assigns configuration and runs no query; the work order object type
        /// is set first because the role lookup depends on it.
        /// </summary>
        public WorkOrderDataList(long translationId)
        {

            DefaultListAType = AyaType.WorkOrder;

            // Left joins keep work orders that have no status, customer, project, contract, source
            // PM or source quote; the columns of the missing side come back null. The head office
            // is reached through acustomer.headofficeid, so it is the customer's head office, and
            // that join must come after the customer join.
            SQLFrom = @"from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join apm on (viewworkorder.frompmid=apm.id)left join aquote on (viewworkorder.fromquoteid=aquote.id)";
            BizRoleSet brs = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The two role flag sets are combined with a bitwise OR, so a user in either set may
            // view the list.
            AllowedRoles = brs.ReadFullRecord | brs.Change;

            // Each name must match a FieldKey below exactly, including its mixed case; all seven
            // are defined.
            DefaultColumns = new List<string> { "WorkOrderSerialNumber", "Customer", "WorkOrderServiceDate", "WorkOrderCloseByDate", "WorkOrderStatus", "Project", "WorkOrderAge"};
            // Rows sort by the serial number field; "-" is the direction marker, where the vendor
            // list uses "+".
            DefaultSortBy = new Dictionary<string, string> { { "WorkOrderSerialNumber", "-" } };
            // The serial field added next is the row id: it shows viewworkorder.serial but
            // identifies the row by viewworkorder.id.
            FieldDefinitions = new List<DataListFieldDefinition>();

            //FIELD DEFINITIONS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSerialNumber", FieldKey = "WorkOrderSerialNumber", AType = AyaType.WorkOrder, UiFieldDataType = UiFieldDataType.Int, SqlIdColumnName = "viewworkorder.id", SqlValueColumnName = "viewworkorder.serial", IsRowId = true });
            // Setting AType together with SqlIdColumnName pairs the shown name with the customer's
            // id, so the cell refers to that customer record; the same pattern is used for head
            // office, project, contract, PM and quote.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            // The shown value is the serial of the source PM or quote, not its id; through the
            // left join it is null when the work order did not come from one.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "WorkOrderFromPMID", TKey = "WorkOrderFromPMID", UiFieldDataType = UiFieldDataType.Int, AType = AyaType.PM, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "WorkOrderFromQuoteID", TKey = "WorkOrderFromQuoteID", UiFieldDataType = UiFieldDataType.Int, AType = AyaType.Quote, SqlIdColumnName = "aquote.id", SqlValueColumnName = "aquote.serial" });

            // The id comes from viewworkorder.laststatusid, which the join equates with
            // aworkorderstatus.id, and SqlColorColumnName adds the status colour alongside the
            // name.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderStatus", FieldKey = "WorkOrderStatus", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.WorkOrderStatus, SqlIdColumnName = "viewworkorder.laststatusid", SqlColorColumnName = "aworkorderstatus.color", SqlValueColumnName = "aworkorderstatus.name" });
            // The translation key says summary but the value read is the notes column.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.notes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "viewworkorder.tags" });
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.Text, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.internalreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customerreferencenumber" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.customercontactname" });
            // Date type for the service date; the close-by field on the next line is also a Date.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderServiceDate", FieldKey = "WorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.servicedate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.completebydate" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInvoiceNumber", FieldKey = "WorkOrderInvoiceNumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.invoicenumber" });
            // Bool type for the onsite flag.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "viewworkorder.onsite" });

            //POSTAL ADDRESS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postaddress" });
            // Postal address fields read viewworkorder's post* columns, kept apart from the street
            // address fields below.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.postcode" });

            //Address
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.address" });
            // Street address fields read viewworkorder's non-post columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.country" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "viewworkorder.addresspostal" });

            //GEOLOCATION
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.latitude" });
            // Latitude and longitude are separate Decimal fields with separate columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "viewworkorder.longitude" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCloseByDate", FieldKey = "WorkOrderCloseByDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "viewworkorder.closebydate" });
            // Both TimeSpan fields use unqualified column names, so SQL resolves each against the
            // tables in SQLFrom and it must exist in exactly one of them.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderAge", FieldKey = "WorkOrderAge", UiFieldDataType = UiFieldDataType.TimeSpan,SqlValueColumnName = "expwoage" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "TimeToCompletion", FieldKey = "TimeToCompletion", UiFieldDataType = UiFieldDataType.TimeSpan, SqlValueColumnName = "durationtocompleted" });

            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom1", FieldKey = $"workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            // All sixteen custom fields share the viewworkorder.customfields column, differ only
            // in their keys, set no UiFieldDataType and are marked not filterable and not
            // sortable.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom2", FieldKey = $"workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom3", FieldKey = $"workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom4", FieldKey = $"workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom5", FieldKey = $"workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom6", FieldKey = $"workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom7", FieldKey = $"workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom8", FieldKey = $"workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom9", FieldKey = $"workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom10", FieldKey = $"workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom11", FieldKey = $"workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom12", FieldKey = $"workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom13", FieldKey = $"workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom14", FieldKey = $"workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom15", FieldKey = $"workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"WorkOrderCustom16", FieldKey = $"workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "viewworkorder.customfields" });

            //META FIELDS FOR HASHIDS
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metacustomer", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.id", IsMeta = true });
            // The meta fields use the id column as both id and value, with the InternalId type and
            // IsMeta set. DataListInternalCriteria filters on "metacustomer" and "metaproject" by
            // name, so renaming either FieldKey would leave that filter pointing at a field that
            // does not exist.
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metaproject", UiFieldDataType = UiFieldDataType.InternalId, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.id", IsMeta = true });

        }//eoc



        /// <summary>
        /// Turns the client criteria string "objectId,typeNumber" into at most one filter option.
        /// currentUserId and userRoles are not read. Every rejected input returns the empty list,
        /// which adds no filtering.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(
            long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            // Returned as is, and so empty, by every early exit below.
            List<DataListFilterOption> criteria = new();
            // A null string becomes "", which splits into one element and fails the length check.
            // Spaces around parts are trimmed, so " 42 , 7 " gives ["42", "7"].
            var args = ((clientCriteria ?? "")).Split(',').Select(static z => z.Trim()).ToArray();
            // Only the first two parts are read; any extra parts are ignored.
            if (args.Length > 1) //WOULD NORMALLY BE EXACTLY 2 ARGS
            {
                int iAType;
                //AYATYPE
                if (!int.TryParse(args[1], out iAType))
                    return criteria;
                // The cast accepts any integer, even one with no named AyaType value; such values
                // fall to the default branch of the switch and are rejected.
                var aType = (AyaType)iAType;
                // Only customer and project types lead to a filter; every other type returns the
                // empty list.
                switch (aType)
                {
                    case AyaType.Customer:
                    case AyaType.Project:
                        break;
                    default:
                        return criteria;
                }
                long objId = 0;
                // The id is checked only after the type is accepted; non-numeric text returns the
                // empty list.
                if (!long.TryParse(args[0], out objId))
                    return criteria;
                // Zero is the only numeric id rejected here.
                if (objId == 0)
                    return criteria;

                // The second switch builds the filter; by this point aType is known to be Customer
                // or Project.
                switch (aType)
                {
                    case AyaType.Customer:
                        // Column names the meta field defined in the constructor, not the visible
                        // Customer field, so the filter compares ids rather than names.
                        DataListFilterOption dlfocust = new()
                        {
                            Column = "metacustomer",
                        };
                        // The value is the trimmed text of args[0], not the parsed number,
                        // combined with "=". For "42,<customer type>" the filter is metacustomer =
                        // "42".
                        dlfocust.Items.Add(new DataListColumnFilter() { value = args[0], op = "=" });
                        criteria.Add(dlfocust);
                        break;


                    case AyaType.Project:
                        // Same shape as the customer case, targeting the metaproject field.
                        DataListFilterOption dlfopro = new()
                        {
                            Column = "metaproject",
                        };
                        // Uses the trimmed args[0] text with "=", just as the customer case does.
                        dlfopro.Items.Add(new DataListColumnFilter() { value = args[0], op = "=" });
                        criteria.Add(dlfopro);
                        break;

                }//switch

            }

            // The list holds at most one filter option: the customer filter, the project filter,
            // or none.
            return criteria;
        }
    }//eoc
}
