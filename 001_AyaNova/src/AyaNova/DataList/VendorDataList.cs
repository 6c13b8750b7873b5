/*
 * Configures a data list for vendor records: the base query reads the avendor table, and each
 * field definition maps a column of it to a list field key, a translation key and a UI data type.
 * All setup happens in the constructor, which sets the object type, the roles allowed to view the
 * list, the default columns and sort, and then the field definitions in display order. The default
 * columns and sort keys name field keys that must exist among these definitions. Sixteen custom
 * field entries share one stored column and are marked as neither filterable nor sortable.
 */
using System.Collections.Generic;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Biz;

namespace AyaNova.DataList
{
    //Define the list
    internal class VendorDataList : DataListProcessingBase
    {
        /// <summary>
        /// The constructor is the only member, so everything the list needs is assigned here. The
        /// field order below is the order in which definitions are added to FieldDefinitions.
        /// </summary>
        public VendorDataList(long translationId)
        {

            // Set first because the role lookup two lines down reads DefaultListAType to pick the
            // vendor role set.
            DefaultListAType = AyaType.Vendor;
            // The table name here is the qualifier every SqlValueColumnName below uses
            // ("avendor.xxx"), so renaming the table means changing each of those strings as well.
            SQLFrom = @"from avendor";
            BizRoleSet brs = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The two role flag sets are combined with a bitwise OR, so a user holding any role in
            // either the full-read set or the change set is allowed.
            AllowedRoles = brs.ReadFullRecord | brs.Change;

            // Each entry must equal a FieldKey defined below, spelled exactly as there;
            // vendorname, vendorphone1, vendoremail and vendortags all exist.
            DefaultColumns = new List<string> { "vendorname", "vendorphone1", "vendoremail", "vendortags" };
            // The key names the vendorname field; "+" is the sort direction marker paired with it.
            DefaultSortBy = new Dictionary<string, string> { { "vendorname", "+" } };
            // The name field is the only definition here with IsRowId, an AType and an
            // SqlIdColumnName, so avendor.id identifies each row and links it to its vendor
            // record.
            FieldDefinitions = new List<DataListFieldDefinition>();

            //FIELD DEFINITIONS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorName", FieldKey = "vendorname", AType = AyaType.Vendor, UiFieldDataType = UiFieldDataType.Text, SqlIdColumnName = "avendor.id", SqlValueColumnName = "avendor.name", IsRowId = true });
            // Fields from here on carry only a value column and no id column or AType, so they
            // show data without linking to another record.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorNotes", FieldKey = "vendornotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.notes" });
            // Bool type: the active flag is presented as a true/false value rather than as text.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Active", FieldKey = "vendoractive", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "avendor.active" });
            // Tags type for the tags column, unlike the plain Text fields around it.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "vendortags", UiFieldDataType = UiFieldDataType.Tags, SqlValueColumnName = "avendor.tags" });
            // Url type tells the UI layer the value is a web address.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WebAddress", FieldKey = "vendorwebaddress", UiFieldDataType = UiFieldDataType.Url, SqlValueColumnName = "avendor.webaddress" });
            // This FieldKey keeps mixed case, unlike the lowercase keys elsewhere, so anything
            // that refers to it has to use exactly this spelling.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorAlertNotes", FieldKey = "VendorAlertNotes", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.alertnotes" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorAccountNumber", FieldKey = "vendoraccountnumber", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.accountnumber" });

            //PHONES
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorPhone1", FieldKey = "vendorphone1", UiFieldDataType = UiFieldDataType.Phone, SqlValueColumnName = "avendor.phone1" });
            // Each of the five phone numbers has its own column and field; only vendorphone1 is
            // among the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorPhone2", FieldKey = "vendorphone2", UiFieldDataType = UiFieldDataType.Phone, SqlValueColumnName = "avendor.phone2" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorPhone3", FieldKey = "vendorphone3", UiFieldDataType = UiFieldDataType.Phone, SqlValueColumnName = "avendor.phone3" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorPhone4", FieldKey = "vendorphone4", UiFieldDataType = UiFieldDataType.Phone, SqlValueColumnName = "avendor.phone4" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorPhone5", FieldKey = "vendorphone5", UiFieldDataType = UiFieldDataType.Phone, SqlValueColumnName = "avendor.phone5" });

            //EMAIL
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "VendorEmail", FieldKey = "vendoremail", UiFieldDataType = UiFieldDataType.Email, SqlValueColumnName = "avendor.emailaddress" });

            //POSTAL ADDRESS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "vendorpostaddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.postaddress" });
            // Postal address fields read the post* columns and use AddressPostal* translation
            // keys, kept apart from the street address fields further down.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "vendorpostcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.postcity" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "vendorpostregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.postregion" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "vendorpostcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.postcountry" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "vendorpostcode", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.postcode" });

            //Address
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "vendoraddress", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.address" });
            // Street address fields read columns without the post prefix, so a vendor can hold a
            // postal address and a physical address at the same time.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "vendorcity", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.city" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "vendorregion", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.region" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "vendorcountry", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.country" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.Text, SqlValueColumnName = "avendor.addresspostal" });

            //GEOLOCATION
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "vendorlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "avendor.latitude" });
            // Latitude and longitude are separate Decimal fields with separate columns.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "vendorlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "avendor.longitude" });

            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom1", FieldKey = $"vendorcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            // All sixteen custom fields read the same avendor.customfields column and differ only
            // in TKey and FieldKey; none sets a UiFieldDataType, and each sets IsFilterable and
            // IsSortable to false.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom2", FieldKey = $"vendorcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom3", FieldKey = $"vendorcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom4", FieldKey = $"vendorcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom5", FieldKey = $"vendorcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom6", FieldKey = $"vendorcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom7", FieldKey = $"vendorcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom8", FieldKey = $"vendorcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom9", FieldKey = $"vendorcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom10", FieldKey = $"vendorcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom11", FieldKey = $"vendorcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom12", FieldKey = $"vendorcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom13", FieldKey = $"vendorcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom14", FieldKey = $"vendorcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom15", FieldKey = $"vendorcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = $"VendorCustom16", FieldKey = $"vendorcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "avendor.customfields" });

        }//eoc
    }//eoc
}
