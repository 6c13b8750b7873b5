using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    //NOTE: spelling is important, this handles class to AyaType mapping

    //ALSO: MUST BE INTERNAL because public shows up as endpoints!
    // Dynamically created and run by the DataListExecution class, not by the controller directly
    internal class QuoteDataList : DataListProcessingBase,
     IDataListInternalCriteria
    {
        //translationId is useful if the lists in question included translation strings (like enum returns) in which case their content would reflect the translation ID
        public QuoteDataList(long translationId) : base()
        {

            //see DataListOutputProcessor
            //If this is not set then no records will be counted or be output 
            //if an object has no appropriate role/access for any given user, so set it sanely!
            //NOTE: AType (aka AyaType) is the business object type (generally same as the DB table) and should be passed along with an ID when
            //it concerns a real object to facilitate client side linking, context menu etc
            //ALSO only define an AType if the sort field is a lookup (id,name) and defined appropriately
            //Leave it at None/0 if it's just a value not a lookup
            DefaultListAType = AyaType.Quote;

            //EVERYTHING following uses aliases to allow for future column index obsolescence.  i.e. you can change the query without needing to update client code that references it
            SQLFrom = @"from aquote left join aquotestatus on (aquote.laststatusid = aquotestatus.id) left join acustomer on (aquote.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (aquote.projectid = aproject.id) left join auser on (aquote.preparedbyid = auser.id) left join acontract on (aquote.contractid = acontract.id)";


            //////////////////////////
            //ROLES
            //Set combined roles needed to get this list which is the single role set OR'ed, (but not for custom columns obviously)
            BizRoleSet roleset = BizRoles.GetRoleSet(DefaultListAType);
            //NOTE: Using "allowedRoles" because including deleted READ is dangerous while FULL is for TECH/SUPERVISOR and HQ deleted objects are full deleted
            AllowedRoles = roleset.ReadFullRecord | roleset.Change;


            //////////////////////////
            //COLUMNS
            DefaultColumns = new List<string>() {
                "QuoteSerialNumber","Customer","QuoteQuoteStatusType","QuoteQuoteRequestDate","QuotePreparedByID"
            };

            //Default sort criteria, must be present even if only default
            DefaultSortBy = new Dictionary<string, string>
            {
                { "QuoteSerialNumber", "-" }
            };




            //Field definitions i.e. columns that may be returned
            FieldDefinitions = new List<DataListFieldDefinition>();

            //Quote
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteSerialNumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteSerialNumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    AType = AyaType.Quote,    //See aType remarks above
                    UiFieldDataType = UiFieldDataType.Numeric,
                    SqlIdColumnName = "aquote.id",
                    SqlValueColumnName = "aquote.serial",
                    IsRowId = true  //primary key
                });
            // Customer is a left join, so quotes with no customer still appear. A quote without a
            // customer also leaves HeadOffice empty, because that join goes through acustomer.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "Customer",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    TKey = "Customer",   //see TKey* files for naming, used as translation key
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.Customer, //Where the lookup "id" field points to
                    SqlIdColumnName = "acustomer.id",
                    SqlValueColumnName = "acustomer.name"
                });

            // Head office is reached only through the customer's headofficeid, not from the quote
            // itself. It is empty when the customer has no head office. The FieldKey uses a
            // workorder prefix, so keep it as written to match the client.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "HeadOffice",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderheadoffice", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.HeadOffice, //Where the lookup "id" field points to
                    SqlIdColumnName = "aheadoffice.id",
                    SqlValueColumnName = "aheadoffice.name"
                });




            // The id is taken from aquote.preparedbyid rather than auser.id. A link id is still
            // sent when the user row is missing, even though the name is then empty.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuotePreparedByID",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuotePreparedByID",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.User, //Where the lookup "id" field points to
                    SqlIdColumnName = "aquote.preparedbyid",
                    SqlValueColumnName = "auser.name"
                });
            // The id comes from the quote's laststatusid, and the name and color come from the
            // joined status row. A quote with no status, or with a status that no longer exists,
            // shows no name or color.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteQuoteStatusType",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteQuoteStatusType", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.QuoteStatus, //Where the lookup "id" field points to
                    //This one also includes a color used to highlight the client output
                    SqlIdColumnName = "aquote.laststatusid",
                    SqlColorColumnName = "aquotestatus.color",
                    SqlValueColumnName = "aquotestatus.name"
                });

            // Notes are shown under the WorkOrderSummary label with a workorder FieldKey. The
            // label and key are shared with work order lists, and only the SQL column is
            // quote-specific.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "WorkOrderSummary",   //see TKey* files for naming, used as translation key
                    FieldKey = "workordernotes", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.notes"
                });
            // "Tags" translation with a workorder-style key. The value is read from aquote.tags.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "Tags",   //see TKey* files for naming, used as translation key
                    FieldKey = "workordertags", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Tags,
                    SqlValueColumnName = "aquote.tags"
                });
            // Project is a left join, and it is also the source for the metaproject filter below.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "Project",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    TKey = "Project",   //see TKey* files for naming, used as translation key
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.Project, //Where the lookup "id" field points to
                    SqlIdColumnName = "aproject.id",
                    SqlValueColumnName = "aproject.name"
                });
            // Contract is optional through a left join. AType Contract makes the client link to
            // the contract when one is set.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "Contract",   //see TKey* files for naming, used as translation key
                    FieldKey = "Contract", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.Contract, //Where the lookup "id" field points to
                    SqlIdColumnName = "acontract.id",
                    SqlValueColumnName = "acontract.name"
                });
            // Reference and contact fields reuse work order translation keys and are plain text on
            // the quote row.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "WorkOrderInternalReferenceNumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "WorkOrderInternalReferenceNumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.internalreferencenumber"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "WorkOrderCustomerReferenceNumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "WorkOrderCustomerReferenceNumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.customerreferencenumber"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "WorkOrderCustomerContactName",   //see TKey* files for naming, used as translation key
                    FieldKey = "WorkOrderCustomerContactName", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.customercontactname"
                });
            // Request date is a default column. The other quote dates below are available to pick
            // but are not shown by default.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteQuoteRequestDate",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteQuoteRequestDate", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aquote.requested"
                });

            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteValidUntilDate",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteValidUntilDate", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aquote.validuntil"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteDateSubmitted",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteDateSubmitted", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aquote.submitted"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteDateApproved",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteDateApproved", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aquote.approved"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "QuoteIntroduction",   //see TKey* files for naming, used as translation key
                    FieldKey = "QuoteIntroduction", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.introduction"
                });
            // Onsite is a boolean on the quote row.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "WorkOrderOnsite",   //see TKey* files for naming, used as translation key
                    FieldKey = "WorkOrderOnsite", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Boolean,
                    SqlValueColumnName = "aquote.onsite"
                });

            // Postal address fields come from the quote's own columns, not from the customer.
            // Changing the customer's address does not change what is shown here.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostalDeliveryAddress",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderpostaddress", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.postaddress"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostalCity",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderpostcity", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.postcity"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostalStateProv",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderpostregion", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.postregion"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostalCountry",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderpostcountry", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.postcountry"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostalPostal",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderpostcode", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.postcode"
                });
            // Physical address fields are also stored on the quote itself.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressDeliveryAddress",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderaddress", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.address"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressCity",   //see TKey* files for naming, used as translation key
                    FieldKey = "workordercity", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.city"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressStateProv",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderregion", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.region"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressCountry",   //see TKey* files for naming, used as translation key
                    FieldKey = "workordercountry", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.country"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressPostal",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderaddresspostal", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aquote.addresspostal"
                });
            // Latitude and longitude are Real values, so the client formats them as decimals.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressLatitude",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderlatitude", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Real,
                    SqlValueColumnName = "aquote.latitude"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "AddressLongitude",   //see TKey* files for naming, used as translation key
                    FieldKey = "workorderlongitude", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Real,
                    SqlValueColumnName = "aquote.longitude"
                });

            // The custom fields use WorkOrderCustom translation keys, but their values come from
            // aquote.customfields. They are not filterable or sortable because all 16 share one
            // column.
            for (var i = 1; i <= 16; i++)
                FieldDefinitions.Add(
                    new DataListFieldDefinition()
                    {
                        TKey = $"WorkOrderCustom{i}",
                        FieldKey = $"workordercustom{i}",//name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                        IsCustomField = true,
                        IsFilterable = false,
                        IsSortable = false,
                        SqlValueColumnName = "aquote.customfields"
                    }
                );


            //////////////////////////
            //Hidden columns used in the query client call
            //Meta filters to get lists of objects for Customer/Project
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "metacustomer",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                                                 //NOTE: no TKEY for these as they are never seen
                    UiFieldDataType = UiFieldDataType.Meta,    //Meta
                    SqlIdColumnName = "acustomer.id",
                    SqlValueColumnName = "acustomer.id",
                    IsMeta = true
                });

            // Meta columns have no TKey and are never shown. They exist only so that
            // DataListInternalCriteria can filter on acustomer.id or aproject.id. The FieldKey
            // must match the Column names used there.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "metaproject",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                                                //NOTE: no TKEY for these as they are never seen
                    UiFieldDataType = UiFieldDataType.Meta,    //Meta
                    SqlIdColumnName = "aproject.id",
                    SqlValueColumnName = "aproject.id",
                    IsMeta = true
                });

        }

        //----------------------------------
        //BELOW ONLY USED BY MY OWN LISTS THAT HAVE INTERNAL CRITERIA I.E. CUSTOMER/PROJECT GET ALL RELATED - WORKORDERS,QUOTES ETC
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            // An empty list means no internal restriction, so the full quote list is returned.
            // Every early return below falls back to that.
            List<DataListFilterOption> filter = new List<DataListFilterOption>();

            //These is very important so that only the foregrounded customer/project related records are returned
            string[] x = (clientCriteria ?? "").Split(',')
                                .Select(z => z.Trim())
                                .ToArray();

            // clientCriteria is expected as "id,type". For example, "42, N" gives x = ["42","N"]
            // after trimming, where N is the integer value of AyaType.Customer or AyaType.Project.
            // Null, empty or single-item input skips filtering, and anything after the second item
            // is ignored.
            if (x.Length > 1)
            {

                int aType = 0;
                // A type that is not numeric means no filter is applied.
                if (!int.TryParse(x[1], out aType))
                    return filter;

                AyaType eType = (AyaType)aType;

                // Only Customer and Project are accepted. Any other type returns no filter, even
                // if the id is valid.
                switch (eType)
                {
                    case AyaType.Customer:
                    case AyaType.Project:
                        break;
                    default:
                        return filter;
                }

                //Hmmmm.... also important that x is numeric so, actual foreign Id related to thid AyaObject type
                long targetObjectId = 0;
                // An id that is not numeric returns no filter. The parsed value is used only for
                // this check and the zero check. The filter itself gets the trimmed text from
                // x[0].
                if (!long.TryParse(x[0], out targetObjectId))
                    return filter;

                // An id of 0 counts as "no object" and returns no filter. Negative ids are not
                // rejected here.
                if (targetObjectId == 0)
                    return filter;


                // Each case adds a single equality filter on the matching hidden meta column. For
                // example, "42,<Customer>" gives metacustomer = 42.
                switch (eType)
                {
                    case AyaType.Customer:
                        filter.Add(new DataListFilterOption() { Column = "metacustomer", Items = { new DataListColumnFilter() { value = x[0], op = "=" } } });
                        break;
                    case AyaType.Project:
                        filter.Add(new DataListFilterOption() { Column = "metaproject", Items = { new DataListColumnFilter() { value = x[0], op = "=" } } });
                        break;

                }
            }
            // At most one filter is ever returned.
            return filter;
        }//eoc
    }//eoc
}//eons
