using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using AyaNova.Util;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.Linq.Expressions;
namespace AyaNova.DataList
{
///////////////////////////////////////////////////////
///////////////////////////////////////////////////////
//CUSTOMER SERVICE REQUEST
internal class ServiceRequestDataList : DataListProcessingBase
{
    /// <summary>
    /// Builds the customer service request list: sources, access roles, default columns and sort,
    /// and fields. The translationId argument is not read in this constructor.
    /// </summary>
    public ServiceRequestDataList(long translationId)
    {
        // Set this first, because the role lookup below reads DefaultListAType to choose the role
        // set.
        DefaultListAType = AyaType.CustomerServiceRequest;
        //////////////////////////////////////////////////////
        //SQL BUILD
        SQLFrom = "from acustomerservicerequest left join acustomer on (acustomerservicerequest.customerid=acustomer.id) left join auser on (acustomerservicerequest.requestedbyuserid=auser.id) left join aunit on (acustomerservicerequest.unitid = aunit.id) left join aworkorderitem as wi on (acustomerservicerequest.workorderitemid=wi.id) left join aworkorder as w on (wi.workorderid=w.id)";
        //
        //////////////////////////////////////////////////////
        //General role check
        //To do what?
        //Set the AyaNova item type you want to check roles for, so functions like ReadFullRecord, Create, Change, Delete etc.
        BizRoleSet biz_roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
  		//check specific roles for what you need - for the entire list here - user must have at least one of these or else they are forbidden
        AllowedRoles = biz_roles.ReadFullRecord | biz_roles.Change;
        //
        //
        //////////////////////////////////////////////////////
        //SORTING
        DefaultColumns = new List<string>
        {
            //NOTE:
            //these should match valid field keys below
            "Created",
            "Customer",
            "CustomerServiceRequestTitle", "CustomerServiceRequestPriority", "CustomerServiceRequestStatus", "CustomerServiceRequestItemUnitID", "WorkOrder"
        };

        // The key "Created" must be a FieldKey defined below. Here "-" sorts it descending, so the
        // newest requests come first; the other lists use "+" for ascending.
        DefaultSortBy = new Dictionary<string, string>(){
            {"Created", "-"}
        };
        //
        //
        //////////////////////////////////////////////////////
        //Field definitions, ok all together in one place
        //
        FieldDefinitions = new List<DataListFieldDefinition>();

        //used as default sorting (see below), and matches it FIRST so make everything lead off with proper cased version in the array
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "CustomerServiceRequestTitle",
            FieldKey = "CustomerServiceRequestTitle",
            AType = AyaType.CustomerServiceRequest,
            UiFieldDataType = UiFieldDataType.Text,
            SqlIdColumnName = "acustomerservicerequest.id",
            SqlValueColumnName = "acustomerservicerequest.name",
            IsRowId = true
        });


        // Has no SqlIdColumnName or AType, so this column only shows the notes value and carries
        // no record id.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "CustomerServiceRequestDetails",
            FieldKey = "CustomerServiceRequestDetails",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "acustomerservicerequest.notes"
        });


        // The FieldKey is all lower case while the TKey is the shared "Tags" key. The
        // DefaultColumns and DefaultSortBy entries match on FieldKey, so any reference to this
        // column must use "customerservicerequesttags".
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "customerservicerequesttags",
            UiFieldDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "acustomerservicerequest.tags"
        });


        // The column is keyed "Created", but its value is read from daterequested and not from a
        // creation timestamp.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Created",
            FieldKey = "Created",
            UiFieldDataType = UiFieldDataType.Date,
            SqlValueColumnName = "acustomerservicerequest.daterequested",
        });

        // A left join supplies these columns, so a request with no customer still appears as a
        // row, and its id and name come back null.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "Customer",
            TKey = "Customer",
            UiFieldDataType = UiFieldDataType.Text,
            AType = AyaType.Customer,
            SqlIdColumnName = "acustomer.id",
            SqlValueColumnName = "acustomer.name"
        });


        // Shows the unit serial and links through aunit.id. It is also left joined, so a request
        // with no unit gives nulls here.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "CustomerServiceRequestItemUnitID",
            TKey = "CustomerServiceRequestItemUnitID",
            UiFieldDataType = UiFieldDataType.Text,
            AType = AyaType.Unit,
            SqlIdColumnName = "aunit.id",
            SqlValueColumnName = "aunit.serial"
        });

        // The id is the parent work order id (w.id) and the shown value is its serial
        // (w.serial), reached through two left joins. A request not linked to a work order
        // item gives nulls for both.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "WorkOrder",
            TKey = "WorkOrder",
            UiFieldDataType = UiFieldDataType.Numeric,
            AType = AyaType.WorkOrder,
            SqlIdColumnName = "w.id",
            SqlValueColumnName = "w.serial"
        });

        // Joined through requestedbyuserid to auser, so the name shown is the requesting user, not
        // the customer.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "CustomerServiceRequestRequestedBy",
            TKey = "CustomerServiceRequestRequestedBy",
            UiFieldDataType = UiFieldDataType.Text,
            AType = AyaType.User,
            SqlIdColumnName = "auser.id",
            SqlValueColumnName = "auser.name"
        });


        // A plain text value with no id column, so it cannot open a record.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "CustomerServiceRequestCustomerReferenceNumber",
            FieldKey = "CustomerServiceRequestCustomerReferenceNumber",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "acustomerservicerequest.customerreferencenumber",
        });


        // EnumType is the trimmed name of the enum type. Each Enum field pairs a type name with
        // the stored status value.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "CustomerServiceRequestStatus",
            FieldKey = "CustomerServiceRequestStatus",
            UiFieldDataType = UiFieldDataType.Enum,
            EnumType = StringUtil.TrimTypeName(typeof(CustomerServiceRequestStatus).ToString()),
            SqlValueColumnName = "acustomerservicerequest.status"
        });


        // Same pattern as Status, using the priority enum type name and the priority column.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "CustomerServiceRequestPriority",
            FieldKey = "CustomerServiceRequestPriority",
            UiFieldDataType = UiFieldDataType.Enum,
            EnumType = StringUtil.TrimTypeName(typeof(CustomerServiceRequestPriority).ToString()),
            SqlValueColumnName = "acustomerservicerequest.priority"
        });

        //////
        //if you add/removed columns or alter them in the relevant serverside object that has custom columns
        //update this list accordingly
        for (int i = 1; i <= 16; i++)
        {
            // Adds sixteen custom fields. All sixteen read the single customfields column, and the
            // number in each key tells them apart, so they cannot be filtered or sorted in SQL.
            // For example, i=3 gives the TKey CustomerServiceRequestCustom3 and the FieldKey
            // customerservicerequestcustom3.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = $"CustomerServiceRequestCustom{i}",
                FieldKey = $"customerservicerequestcustom{i}",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acustomerservicerequest.customfields"
            });
        }

    }//eoc


}//eoc

///////////////////////////////////////////////////////
///////////////////////////////////////////////////////
//TASK GROUP
internal class TaskGroupDataList : DataListProcessingBase
{
    /// <summary>
    /// Task group list: a single table with no joins. The translationId argument is not read here.
    /// </summary>
    public TaskGroupDataList(long translationId)
    {
        // Must come before GetRoleSet, which reads this value.
        DefaultListAType = AyaType.TaskGroup;
        //////////////////////////////////////////////////////
        //SQL BUILD
        SQLFrom = @"from ataskgroup";
        //
        //////////////////////////////////////////////////////
        //General role check
        //To do what?
        //Set the AyaNova item type you want to check roles for, so functions like ReadFullRecord, Create, Change, Delete etc.
        BizRoleSet biz_roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
  		//check specific roles for what you need - for the entire list here - user must have at least one of these or else they are forbidden
        AllowedRoles = biz_roles.ReadFullRecord | biz_roles.Change;
        //
        //
        //////////////////////////////////////////////////////
        //SORTING
        DefaultColumns = new List<string>
        {
            //NOTE:
            //these should match valid field keys below
            "taskgroupname"
        };

        // Sorts by the lower case FieldKey "taskgroupname", which matches the first definition
        // below, not its TKey "TaskGroupName".
        DefaultSortBy = new Dictionary<string, string>(){
            {"taskgroupname", "+"}
        };
        //
        //
        //////////////////////////////////////////////////////
        //Field definitions, ok all together in one place
        //
        FieldDefinitions = new List<DataListFieldDefinition>();

        //used as default sorting (see below), and matches it FIRST so make everything lead off with proper cased version in the array
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaskGroupName",
            FieldKey = "taskgroupname",
            AType = AyaType.TaskGroup,
            UiFieldDataType = UiFieldDataType.Text,
            SqlIdColumnName = "ataskgroup.id",
            SqlValueColumnName = "ataskgroup.name",
            IsRowId = true
        });

        // The FieldKey is the plain "Notes". Keys only need to be unique within this list.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaskGroupNotes",
            FieldKey = "Notes",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "ataskgroup.notes"
        });

        // The TKey is the shared "Active", but the FieldKey is the list-specific
        // "taskgroupactive". Any default column or sort entry must use that FieldKey.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Active",
            FieldKey = "taskgroupactive",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "ataskgroup.active"
        });

    }//eoc


}//eoc

///////////////////////////////////////////////////////
///////////////////////////////////////////////////////
//TAXCODE
internal class TaxCodeDataList : DataListProcessingBase
{
    /// <summary>
    /// Tax code list over the single ataxcode table. The translationId argument is not read.
    /// </summary>
    public TaxCodeDataList(long translationId)
    {
        // Set before the role lookup that depends on it.
        DefaultListAType = AyaType.TaxCode;
        //////////////////////////////////////////////////////
        //SQL BUILD
        SQLFrom = @"from ataxcode";
        //
        //////////////////////////////////////////////////////
        //General role check
        //To do what?
        //Set the AyaNova item type you want to check roles for, so functions like ReadFullRecord, Create, Change, Delete etc.
        BizRoleSet biz_roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
  		//check specific roles for what you need - for the entire list here - user must have at least one of these or else they are forbidden
        AllowedRoles = biz_roles.ReadFullRecord | biz_roles.Change;
        //
        //
        //////////////////////////////////////////////////////
        //SORTING
        DefaultColumns = new List<string>
        {
            //NOTE:
            //these should match valid field keys below
            "Name",
            "TaxCodeTaxA", "TaxCodeTaxB", "TaxCodeTaxOnTax", "Active"
        };

        // "Name" here is the FieldKey of the row id field below, sorted ascending.
        DefaultSortBy = new Dictionary<string, string>(){
            {"Name", "+"}
        };
        //
        //
        //////////////////////////////////////////////////////
        //Field definitions, ok all together in one place
        //
        FieldDefinitions = new List<DataListFieldDefinition>();

        //used as default sorting (see below), and matches it FIRST so make everything lead off with proper cased version in the array
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Name",
            FieldKey = "Name",
            AType = AyaType.TaxCode,
            UiFieldDataType = UiFieldDataType.Text,
            SqlIdColumnName = "ataxcode.id",
            SqlValueColumnName = "ataxcode.name",
            IsRowId = true
        });

        // Notes text only, with no record link.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaxCodeNotes",
            FieldKey = "TaxCodeNotes",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "ataxcode.notes"
        });


        // The FieldKey "Active" matches the Active entry in DefaultColumns.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Active",
            FieldKey = "Active",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "ataxcode.active"
        });


        // The stored tags column is shown with the Tags UI type.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "Tags",
            UiFieldDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "ataxcode.tags"
        });

        // Shown as a decimal from the stored taxapct column.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaxCodeTaxA",
            FieldKey = "TaxCodeTaxA",
            UiFieldDataType = UiFieldDataType.Decimal,
            SqlValueColumnName = "ataxcode.taxapct"
        });

        // Shown as a decimal from taxbpct, in the same way as tax A.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaxCodeTaxB",
            FieldKey = "TaxCodeTaxB",
            UiFieldDataType = UiFieldDataType.Decimal,
            SqlValueColumnName = "ataxcode.taxbpct"
        });

        // A boolean flag read straight from ataxcode.taxontax. This list only displays it and does
        // not compute any tax from it.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TaxCodeTaxOnTax",
            FieldKey = "TaxCodeTaxOnTax",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "ataxcode.taxontax"
        });

        //////
        //if you add/removed columns or alter them in the relevant serverside object that has custom columns
        //update this list accordingly
        for (int i = 1; i <= 16; i++)
        {
            // The FieldKey mixes case, for example i=1 gives "TaxCodecustom1". All sixteen share
            // ataxcode.customfields, so none can be filtered or sorted.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = $"TaxCodeCustom{i}",
                FieldKey = $"TaxCodecustom{i}",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "ataxcode.customfields"
            });
        }

    }//eoc


}//eoc

///////////////////////////////////////////////////////
///////////////////////////////////////////////////////
//TRANSLATION
internal class TranslationDataList : DataListProcessingBase
{
    /// <summary>
    /// Translation list over atranslation. It has no custom fields and no tags. The translationId
    /// argument is not read.
    /// </summary>
    public TranslationDataList(long translationId)
    {
        // Must be set before the role lookup.
        DefaultListAType = AyaType.Translation;
        //////////////////////////////////////////////////////
        //SQL BUILD
        SQLFrom = @"from atranslation";
        //
        //////////////////////////////////////////////////////
        //General role check
        //To do what?
        //Set the AyaNova item type you want to check roles for, so functions like ReadFullRecord, Create, Change, Delete etc.
        BizRoleSet biz_roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
  		//check specific roles for what you need - for the entire list here - user must have at least one of these or else they are forbidden
        AllowedRoles = biz_roles.ReadFullRecord | biz_roles.Change;
        //
        //
        //////////////////////////////////////////////////////
        //SORTING
        DefaultColumns = new List<string>
        {
            //NOTE:
            //these should match valid field keys below
            "name", "stock",
            "cjkindex" // <-- optional sample of non-text column (adds in default sort by selection options)
        };

        // Sorts by the lower case FieldKey "name", not its TKey "Translation".
        DefaultSortBy = new Dictionary<string, string>(){
            {"name", "+"}
        };
        //
        //
        //////////////////////////////////////////////////////
        //Field definitions, ok all together in one place
        //
        FieldDefinitions = new List<DataListFieldDefinition>();

        //used as default sorting (see below), and matches it FIRST so make everything lead off with proper cased version in the array
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Translation",
            FieldKey = "name",
            AType = AyaType.Translation,
            UiFieldDataType = UiFieldDataType.Text,
            SqlIdColumnName = "atranslation.id",
            SqlValueColumnName = "atranslation.name",
            IsRowId = true
        });

        // The boolean cjkindex column. It is listed in DefaultColumns, so it appears by default.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "GlobalCJKIndex",
            FieldKey = "cjkindex",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "atranslation.cjkindex"
        });

        // The FieldKey "stock" is shown under the ReadOnly translation key, and its value comes
        // from atranslation.stock.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "ReadOnly",
            FieldKey = "stock",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "atranslation.stock"
        });

    }//eoc


}//eoc

///////////////////////////////////////////////////////
///////////////////////////////////////////////////////
//TRAVEL RATE
internal class TravelRateDataList : DataListProcessingBase
{
    /// <summary>
    /// Travel rate list over atravelrate, with sixteen custom fields. The translationId argument is
    /// not read.
    /// </summary>
    public TravelRateDataList(long translationId)
    {
        // Set before GetRoleSet reads it.
        DefaultListAType = AyaType.TravelRate;
        //////////////////////////////////////////////////////
        //SQL BUILD
        SQLFrom = @"from atravelrate";
        //
        //////////////////////////////////////////////////////
        //General role check
        //To do what?
        //Set the AyaNova item type you want to check roles for, so functions like ReadFullRecord, Create, Change, Delete etc.
        BizRoleSet biz_roles = Biz.BizRoles.GetRoleSet(DefaultListAType);
  		//check specific roles for what you need - for the entire list here - user must have at least one of these or else they are forbidden
        AllowedRoles = biz_roles.ReadFullRecord | biz_roles.Change;
        //
        //
        //////////////////////////////////////////////////////
        //SORTING
        DefaultColumns = new List<string>
        {
            //NOTE:
            //these should match valid field keys below
            "Name",
            "Cost", "RateCharge", "RateUnitChargeDescriptionID", "Active"
        };

        // Sorts ascending by the FieldKey "Name", the row id field.
        DefaultSortBy = new Dictionary<string, string>(){
            {"Name", "+"}
        };
        //
        //
        //////////////////////////////////////////////////////
        //Field definitions, ok all together in one place
        //
        FieldDefinitions = new List<DataListFieldDefinition>();

        //used as default sorting (see below), and matches it FIRST so make everything lead off with proper cased version in the array
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Name",
            FieldKey = "Name",
            AType = AyaType.TravelRate,
            UiFieldDataType = UiFieldDataType.Text,
            SqlIdColumnName = "atravelrate.id",
            SqlValueColumnName = "atravelrate.name",
            IsRowId = true
        });

        // The verbatim string prefix does not change the key text.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = @"TravelRateNotes",
            FieldKey = "TravelRateNotes",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "atravelrate.notes"
        });


        // The FieldKey "Active" is referenced by DefaultColumns.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Active",
            FieldKey = "Active",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "atravelrate.active"
        });


        // Tags come from the stored atravelrate.tags column.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "Tags",
            UiFieldDataType = UiFieldDataType.Tags,
            SqlValueColumnName = "atravelrate.tags"
        });

        // Account number shown as plain text.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "RateAccountNumber",
            FieldKey = "RateAccountNumber",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "atravelrate.accountnumber"
        });

        // Cost is shown with the currency type.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Cost",
            FieldKey = "Cost",
            UiFieldDataType = UiFieldDataType.Currency,
            SqlValueColumnName = "atravelrate.cost"
        });

        // The charge amount is shown with the currency type, under the RateCharge key.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "RateCharge",
            FieldKey = "RateCharge",
            UiFieldDataType = UiFieldDataType.Currency,
            SqlValueColumnName = "atravelrate.charge"
        });

        // The unit column is shown as text under this key. DefaultColumns references it by the
        // same FieldKey.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "RateUnitChargeDescriptionID",
            FieldKey = "RateUnitChargeDescriptionID",
            UiFieldDataType = UiFieldDataType.Text,
            SqlValueColumnName = "atravelrate.unit"
        });

        // The TKey RateContractRate is paired with the FieldKey "ContractOnly". References must
        // use "ContractOnly".
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "RateContractRate",
            FieldKey = "ContractOnly",
            UiFieldDataType = UiFieldDataType.Boolean,
            SqlValueColumnName = "atravelrate.contractonly"
        });

        //////
        //if you add/removed columns or alter them in the relevant serverside object that has custom columns
        //update this list accordingly
        for (int i = 1; i <= 16; i++)
        {
            // Sixteen custom fields, all reading atravelrate.customfields. For example, i=16 gives
            // the FieldKey "TravelRatecustom16". They cannot be filtered or sorted.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = $"TravelRateCustom{i}",
                FieldKey = $"TravelRatecustom{i}",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "atravelrate.customfields"
            });
        }

    }//eoc


}//eoc


}//eons
