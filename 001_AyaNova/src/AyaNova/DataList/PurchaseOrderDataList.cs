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
    internal class PurchaseOrderDataList : DataListProcessingBase
    {
        //translationId is useful if the lists in question included translation strings (like enum returns) in which case their content would reflect the translation ID
        public PurchaseOrderDataList(long translationId) : base()
        {

            //see DataListOutputProcessor
            //If this is not set then no records will be counted or be output 
            //if an object has no appropriate role/access for any given user, so set it sanely!
            //NOTE: AType (aka AyaType) is the business object type (generally same as the DB table) and should be passed along with an ID when
            //it concerns a real object to facilitate client side linking, context menu etc
            //ALSO only define an AType if the sort field is a lookup (id,name) and defined appropriately
            //Leave it at None/0 if it's just a value not a lookup
            DefaultListAType = AyaType.PurchaseOrder;

            //EVERYTHING following uses aliases to allow for future column index obsolescence.  i.e. you can change the query without needing to update client code that references it
            SQLFrom = @"from apurchaseorder left join avendor on (apurchaseorder.vendorid=avendor.id)left join acustomer on (apurchaseorder.dropshiptocustomerid=acustomer.id)left join aproject on (apurchaseorder.projectid=aproject.id)";


            //////////////////////////
            //ROLES
            //Set combined roles needed to get this list which is the single role set OR'ed, (but not for custom columns obviously)
            BizRoleSet roleset = BizRoles.GetRoleSet(DefaultListAType);
            //NOTE: Using "allowedRoles" because including deleted READ is dangerous while FULL is for TECH/SUPERVISOR and HQ deleted objects are full deleted
            AllowedRoles = roleset.ReadFullRecord | roleset.Change;


            //////////////////////////
            //COLUMNS
            DefaultColumns = new List<string>() {
                "PurchaseOrderPONumber","Vendor","PurchaseOrderOrderedDate","PurchaseOrderStatus","PurchaseOrderExpectedReceiveDate"
            };

            //Default sort criteria, must be present even if only default
            DefaultSortBy = new Dictionary<string, string>
            {
                { "PurchaseOrderPONumber", "-" }
            };




            //Field definitions i.e. columns that may be returned
            FieldDefinitions = new List<DataListFieldDefinition>();

            //PURCHASE ORDER
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderPONumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderPONumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    AType = AyaType.PurchaseOrder,    //See aType remarks above
                    UiFieldDataType = UiFieldDataType.Numeric,
                    SqlIdColumnName = "apurchaseorder.id",
                    SqlValueColumnName = "apurchaseorder.serial",
                    IsRowId = true  //primary key
                });

            // Free text columns with no lookup. AType is left unset, as the remarks at the top of
            // the constructor require for plain values.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderNotes",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderNotes", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "apurchaseorder.notes"
                });
            // The FieldKey is just "Tags", with no PO prefix, unlike the project list. A client
            // that saved this key depends on it staying the same.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "Tags",   //see TKey* files for naming, used as translation key
                    FieldKey = "Tags", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Tags,
                    SqlValueColumnName = "apurchaseorder.tags"
                });

            // Vendor memo is a plain text column on the purchase order row.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderVendorMemo",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderVendorMemo", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "apurchaseorder.vendormemo"
                });
            // The drop-ship customer comes from a left join, so purchase orders that are not
            // drop-shipped stay in the list with this column empty. The lookup id is acustomer.id,
            // and AType Customer lets the client link to that customer.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "PurchaseOrderDropShipToCustomerID",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    TKey = "PurchaseOrderDropShipToCustomerID",   //see TKey* files for naming, used as translation key
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.Customer, //Where the lookup "id" field points to
                    SqlIdColumnName = "acustomer.id",
                    SqlValueColumnName = "acustomer.name"
                });
            // Reference number is plain text and is not a lookup.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderReferenceNumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderReferenceNumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "apurchaseorder.referencenumber"
                });
            // Vendor is also a left join, so a PO with no vendor, or one whose vendor row is
            // missing, is still listed. "Vendor" is one of the DefaultColumns, so keep the key
            // unchanged.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "Vendor",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    TKey = "Vendor",   //see TKey* files for naming, used as translation key
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.Vendor, //Where the lookup "id" field points to
                    SqlIdColumnName = "avendor.id",
                    SqlValueColumnName = "avendor.name"
                });
            // The ordered date is one of the default columns. The expected receive date below is
            // one as well.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderOrderedDate",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderOrderedDate", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "apurchaseorder.ordereddate"
                });
            // Plain date value. There is no AType because it is not a lookup.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderExpectedReceiveDate",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderExpectedReceiveDate", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "apurchaseorder.expectedreceivedate"
                });

            // Enum columns send the raw status value. The client translates it using the enum name
            // given in EnumType, which is the type name after TrimTypeName. Renaming the
            // PurchaseOrderStatus type changes that name.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PurchaseOrderStatus",
                FieldKey = "PurchaseOrderStatus",
                UiFieldDataType = UiFieldDataType.Enum,
                EnumType = typeof(PurchaseOrderStatus).ToString().TrimTypeName(),
                SqlValueColumnName = "apurchaseorder.status"
            });
            // Project is an optional left join. POs that have no project show an empty value and
            // no link id.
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

            // Receipt text fields map to the generic text1 and text2 columns of apurchaseorder.
            // The TKey gives them their visible label.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderReceiptText1",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderReceiptText1", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "apurchaseorder.text1"
                });
            // Second receipt text field. It is defined the same way as the first.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "PurchaseOrderReceiptText2",   //see TKey* files for naming, used as translation key
                    FieldKey = "PurchaseOrderReceiptText2", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "apurchaseorder.text2"
                });



            // The 16 custom fields all read apurchaseorder.customfields and differ only by their
            // number. Because they share one JSON-style column, they are marked neither filterable
            // nor sortable.
            for (var i = 1; i <= 16; i++)
                FieldDefinitions.Add(
                    new DataListFieldDefinition()
                    {
                        TKey = $"PurchaseOrderCustom{i}",
                        FieldKey = $"purchaseordercustom{i}",//name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                        IsCustomField = true,
                        IsFilterable = false,
                        IsSortable = false,
                        SqlValueColumnName = "apurchaseorder.customfields"
                    }
                );
        }

    }
}
