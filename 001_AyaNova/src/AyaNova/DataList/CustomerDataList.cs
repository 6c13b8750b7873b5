/*
 * Defines the customer data list: a SQL FROM clause that joins each customer to its head office,
 * its contract and, through a lateral subquery, its latest completed work order, plus one field
 * definition per selectable column. Each definition maps a field key to a translation key, a UI
 * data type and the SQL column it reads, so every column named must be reachable through the
 * tables and aliases in SQLFrom. The constructor fills the inherited list properties in one pass.
 * DataListInternalCriteria reads a client criteria string of the form ID,PARENTATYPE and returns a
 * filter on the hidden metaheadoffice field only for a head office parent with a nonzero id.
 */
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using System.Collections.Generic;
using System.Linq;

namespace AyaNova.DataList
{
    //Customer
    //Customer children
    internal class CustomerDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Builds the whole list definition in the constructor and computes nothing later. A new
        /// column needs a FieldDefinitions entry here and, if it comes from another table, a join
        /// in SQLFrom.
        /// </summary>
        public CustomerDataList(long translationId)
        {
            // The list's own record type. It also selects the role set read just below, so
            // changing it changes which roles may open the list.
            DefaultListAType = AyaType.Customer;
            // The lateral subquery runs once per customer and returns at most one work order, the
            // completed one with the latest service date. Work orders that are not completed or
            // have no service date are never chosen. ON TRUE keeps
            // customers who have no work orders, and their LastServiceWorkOrder columns come back
            // null. Two work orders with the same service date leave the choice between them
            // unspecified. The alias lwo and the three column names are referenced by the field
            // definitions below, so renaming any of them means changing those definitions too.
            SQLFrom = @"FROM ACUSTOMER
LEFT JOIN AHEADOFFICE ON (ACUSTOMER.HEADOFFICEID = AHEADOFFICE.ID)
LEFT JOIN ACONTRACT ON (ACUSTOMER.CONTRACTID = ACONTRACT.ID)
LEFT JOIN LATERAL
	(SELECT serial AS LASTWORKORDERSERIAL,
			SERVICEDATE AS LASTWORKORDERSERVICEDATE,
			AWORKORDER.ID AS LASTWORKORDERID
		FROM AWORKORDER
		LEFT JOIN AWORKORDERSTATUS ON AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID
		WHERE AWORKORDER.CUSTOMERID = ACUSTOMER.ID
			AND AWORKORDERSTATUS.COMPLETED = TRUE
			AND AWORKORDER.SERVICEDATE IS NOT NULL
		ORDER BY AWORKORDER.SERVICEDATE DESC
		LIMIT 1) AS LWO ON TRUE";
            // Looks up the role flags defined for customers. It merges the full-read and change
            // sets with a bitwise OR into one AllowedRoles value, so a role in either set is
            // included.
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;
            // Each entry is a FieldKey that must match a definition below. Here customername,
            // customerphone1, customeremail and customerheadoffice all do.
            DefaultColumns = new List<string> { "customername", "customerphone1", "customeremail", "customerheadoffice" };
            // Sorts on the customername field with the "+" direction marker. The note and log
            // lists in this folder use "-" on their date fields.
            DefaultSortBy = new Dictionary<string, string> { { "customername", "+" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // Shows the latest completed work order as a link: AType WorkOrder, with the id from
            // lwo.LASTWORKORDERID and the displayed serial from lwo.lastworkorderserial. The mixed
            // case resolves to the same columns because PostgreSQL folds unquoted names to lower
            // case. For a customer with no qualifying work order, both columns are null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "LastServiceWorkOrder",
                TKey = "LastServiceWorkOrder",
                AType = AyaType.WorkOrder,
                UiFieldDataType = UiFieldDataType.Object,
                SqlIdColumnName = "lwo.LASTWORKORDERID",
                SqlValueColumnName = "lwo.lastworkorderserial"
            });
            // Reads the same subquery row as the previous field but only its service date. It has
            // no id column, so it is a plain date value, and it is null whenever the previous
            // field is.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "LastServiceWorkOrderServiceDate",
                FieldKey = "LastServiceWorkOrderServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "lwo.lastworkorderservicedate"
            });
            // The row id field: acustomer.id identifies each row and acustomer.name is the shown
            // value. It is the only definition in this list with IsRowId set.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerName",
                FieldKey = "customername",
                AType = AyaType.Customer,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name",
                IsRowId = true
            });
            // Plain text read straight from the customer row needs only a value column. With no
            // AType and no id column, it carries no record link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerNotes",
                FieldKey = "customernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.notes"
            });
            // The field key customeractive differs from the shared translation key Active. The
            // default column and sort lists refer to field keys, not translation keys.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "customeractive",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "acustomer.active"
            });
            // The customer row's tags column, typed Tags rather than Text.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "customertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "acustomer.tags"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WebAddress",
                FieldKey = "customerwebaddress",
                UiFieldDataType = UiFieldDataType.Url,
                SqlValueColumnName = "acustomer.webaddress"
            });
            // Its FieldKey keeps the mixed case of its TKey, as the two last work order fields do.
            // Most other keys in this list are lower case.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerAlertNotes",
                FieldKey = "CustomerAlertNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.alertnotes"
            });


            // Parent link to the head office: AType HeadOffice, with the id from aheadoffice.id
            // and the text from its name. The LEFT JOIN leaves both null for customers without a
            // head office, and those customers still appear.
            FieldDefinitions.Add(new DataListFieldDefinition
            {//parent
                TKey = "HeadOffice",
                FieldKey = "customerheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });
            // Read from acustomer itself, not from the joined head office row, so it does not
            // depend on the head office join.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerBillHeadOffice",
                FieldKey = "customerbillheadoffice",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "acustomer.billheadoffice"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerTechNotes",
                FieldKey = "customertechnotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.technotes"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerAccountNumber",
                FieldKey = "customeraccountnumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.accountnumber"
            });
            // Parent link to the contract, built like the head office field from the acontract
            // join. Customers without a contract get nulls here.
            FieldDefinitions.Add(new DataListFieldDefinition
            {//parent
                TKey = "Contract",
                FieldKey = "customercontract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });
            // The expiry date comes from acustomer.contractexpires, not from the joined contract
            // row, so it does not depend on the contract join.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "ContractExpires",
                FieldKey = "customercontractexpires",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "acustomer.contractexpires"
            });
            // The five phone fields differ only by the number in TKey, FieldKey and column. Only
            // customerphone1 is among the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerPhone1",
                FieldKey = "customerphone1",
                UiFieldDataType = UiFieldDataType.Phone,
                SqlValueColumnName = "acustomer.phone1"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerPhone2",
                FieldKey = "customerphone2",
                UiFieldDataType = UiFieldDataType.Phone,
                SqlValueColumnName = "acustomer.phone2"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerPhone3",
                FieldKey = "customerphone3",
                UiFieldDataType = UiFieldDataType.Phone,
                SqlValueColumnName = "acustomer.phone3"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerPhone4",
                FieldKey = "customerphone4",
                UiFieldDataType = UiFieldDataType.Phone,
                SqlValueColumnName = "acustomer.phone4"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerPhone5",
                FieldKey = "customerphone5",
                UiFieldDataType = UiFieldDataType.Phone,
                SqlValueColumnName = "acustomer.phone5"
            });
            // A default column. Its FieldKey customeremail maps to the emailaddress column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerEmail",
                FieldKey = "customeremail",
                UiFieldDataType = UiFieldDataType.Email,
                SqlValueColumnName = "acustomer.emailaddress"
            });
            // Postal address group: these five fields use customerpost* keys and post* columns,
            // separate from the street address group that follows.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "customerpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.postaddress"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCity",
                FieldKey = "customerpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.postcity"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "customerpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.postregion"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCountry",
                FieldKey = "customerpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.postcountry"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalPostal",
                FieldKey = "customerpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.postcode"
            });
            // Street address group: keys without "post", reading address, city, region, country
            // and addresspostal from the customer row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "customeraddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.address"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCity",
                FieldKey = "customercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.city"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressStateProv",
                FieldKey = "customerregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.region"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCountry",
                FieldKey = "customercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.country"
            });
            // The street postal code is keyed customeraddresspostal and read from addresspostal.
            // The postal-address code above is customerpostcode, read from postcode.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostal",
                FieldKey = "customeraddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.addresspostal"
            });
            // Latitude and longitude are typed Decimal rather than Text.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressLatitude",
                FieldKey = "customerlatitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "acustomer.latitude"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressLongitude",
                FieldKey = "customerlongitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "acustomer.longitude"
            });

            // Sixteen custom fields all read the same acustomer.customfields column. Nothing in
            // these definitions picks one value out of it, so they differ only by TKey and
            // FieldKey. Each is marked IsCustomField and is neither filterable nor sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom1",
                FieldKey = "customercustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom2",
                FieldKey = "customercustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom3",
                FieldKey = "customercustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom4",
                FieldKey = "customercustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom5",
                FieldKey = "customercustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom6",
                FieldKey = "customercustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom7",
                FieldKey = "customercustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom8",
                FieldKey = "customercustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom9",
                FieldKey = "customercustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom10",
                FieldKey = "customercustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom11",
                FieldKey = "customercustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom12",
                FieldKey = "customercustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom13",
                FieldKey = "customercustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom14",
                FieldKey = "customercustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom15",
                FieldKey = "customercustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });
            // Last of the sixteen custom field definitions, following the same pattern with the
            // number 16 in both keys.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerCustom16",
                FieldKey = "customercustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomer.customfields"
            });

            //meta for internal criteria/parent
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metaheadoffice",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.id",
                IsMeta = true
            });

        }//eoc
        //
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            //filter customers by head office if that clientCriteria is present
            var filterOptionsHolder = new List<DataListFilterOption> { };
            //empty list if head office not set
            //expecting ClientCriteria in the format:  ID,PARENTATYPE
            var parts = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // Splits on commas and trims each part, so " 42 , N " becomes ["42", "N"], where N is
            // the integer value of AyaType.HeadOffice. A null, empty or comma-free string gives a
            // single part, skips this block and returns the empty list. Parts beyond the second
            // are ignored.
            if (parts.Length > 1)
            {
                // A non-numeric type part returns the empty list instead of throwing.
                if (!int.TryParse(parts[1], out int atype))
                    return filterOptionsHolder;
                // Any integer casts to AyaType without a range check. The comparison that follows
                // is what rejects every value other than HeadOffice.
                var PARENTATYPE = (AyaType)atype;
                if (PARENTATYPE != AyaType.HeadOffice)
                    return filterOptionsHolder;
                // The id part must parse as a long, so "abc,N" returns no filter.
                if (!long.TryParse(parts[0], out long PARENTID))
                    return filterOptionsHolder;
                // An id of 0 also returns the empty list, so "0,N" adds no head office condition.
                if (PARENTID == 0) return filterOptionsHolder;
                if (PARENTATYPE == AyaType.HeadOffice)
                {
                    // Targets the hidden metaheadoffice field, whose value column is
                    // aheadoffice.id.
                    var thisFilter = new DataListFilterOption { Column = "metaheadoffice" };
                    // Sends the trimmed text of parts[0] with the "=" operator, not the parsed
                    // PARENTID. For example, "0042,N" sends "0042".
                    thisFilter.Items.Add(new DataListColumnFilter { value = parts[0], op = "=" });
                    filterOptionsHolder.Add(thisFilter);
                }
            }
            // Empty unless every check above passed, in which case it holds exactly one head
            // office filter.
            return filterOptionsHolder;
        }
    }//eoc

}//eons
