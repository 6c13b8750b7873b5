using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
namespace AyaNova.DataList
{

    /// <summary>
    /// One row per preventive-maintenance item task. The joins run from the PM header through its
    /// items to their tasks, so the header and item columns repeat on every task row. For example,
    /// a PM with 2 items of 3 tasks each gives 6 rows, and each row carries the same serial and
    /// customer. Implementing IDataListInternalCriteria lets the list add a server-side filter that
    /// the client cannot remove. That filter is what keeps rows without a task out of the results.
    /// </summary>
    internal class PMItemTaskDataList : DataListProcessingBase, IDataListInternalCriteria
    {

        public PMItemTaskDataList(long translationId)
        {
            //=========================================================================================================
            //=========================================================================================================
            // !!!! NOTE that this means if you REMOVE these and want a total server memory refresh you must reboot the server
            //      since they are not cleared by simply reloading data in admin which is normally done - manually clear the cache at that time
            //
            // !!!! IMPORTANT!! If you add or remove ANY qualifiers here - also check the client 
            //AyaNova.client/src/datalistfieldsbullpen.js
            // It must be updated with any changes made here
            // BUT REMEMBER you can only do it for non-null qualifiers in the ts file

            //what object is in use here?
            DefaultListAType = AyaNova.Biz.AyaType.PM;

            //joins
            //you can alias the table names here and then use them on the columns names below...
            //----STYLE GUIDE---- all tables lower case (like the DbSet)
            //always use "left join" to do any join here as we need to get the data even if related items don't exist 
            //and we are using left to right table syntax SP would have to swap for right to left
            //----STYLE GUIDE---- all joins must be aliased as follows:
            //LeftTable.RightTableIdField == RightTable.id
            //MyTable.RelatedTableIdField == RelatedTable.id REMEMBER THIS!!!
            SQLFrom = @"from apm left join acustomer on (apm.customerid = acustomer.id) left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) left join aproject on (apm.projectid = aproject.id) left join acontract on (apm.contractid = acontract.id)left join apmitem on apm.id=apmitem.pmid left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) left join apmitemtask on apmitem.id=apmitemtask.pmitemid left join auser on (apmitemtask.completedbyuserid=auser.id) ";

            //permissions
            //WHO can use this list (client can send it's a filter for secondary purposes to limit list further but only for users that can
            //otherwise use that object)
            //acceptable single roles are ReadFullRecord and Change, generally if you can change something, 
            //you can read it's full record! And as a shortcut if you're an admin you can do anything.
            BizRoleSet set = BizRoles.GetRoleSet(this.DefaultListAType);
            // The role sets are flag values combined with a bitwise OR. A user holding any role in
            // either the read-full-record set or the change set for PM may open this list. Leaving
            // out Change would lock out users who can edit a PM but are not listed as readers.
            AllowedRoles = set.ReadFullRecord | set.Change;

            //default columns
            //LOCKED DOWN: These names must match form AyaNova.Biz.DataListDefaultColumnSetupJob 
            //the names should be in T text format
            DefaultColumns = new List<string> { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "WorkOrderItemSequence", "WorkOrderItemSummary", "WorkOrderItemTaskTaskID", "WorkOrderItemTaskUser", "WorkOrderItemTaskWorkOrderItemTaskCompletionType", "WorkOrderItemTaskCompletedDate", "WorkOrderItemTaskSequence" };

            //default sortby
            //REMINDER: You MUST also add a custom settings key in the sxorttableclass in server that may use this if the 
            //sort column name you'll be using is user-changeable
            //REMINDER: Whatever field name goes here it MUST be a field available in the FieldDefinitions below so it can be sorted on
            DefaultSortBy = new Dictionary<string, string>
            {
                { "PMSerialNumber", "-" },
                { "WorkOrderItemSequence", "+" },
                { "WorkOrderItemTaskSequence", "+" }
            };


            //List field definitions
            //PERMISSIONS
            //NOTE: Server wide permission will be applied first and maximally
            //fields don't have their own permissions, they exist within the core permission rights of the object

            //NOTE ON SQL qualifiers:
            //For definitions with NO data directly attached but a lookup instead (ie, tech = 3) ? in sql statement and 
            //leave col1 as the id and col2 as null

            //ColumnDefinitions are as follows:
            // TKey = for standard column names that need a client side lookup (T. key for example)
            // Label= for custom columns that don't have a T. key and instead need a text label assigned.
            // FieldKey - only used for custom columns and can be any valid client column and text
            // AType = the AType it links to, standard client will add a link to these
            // Width = default width, I find it doesn't get used for much client side but you should define it
            //          for something that might get used, say user maybe
            // UiFieldDataType = the datatype in the ui so formats well for display there, typical db datatypes like datetime bool etc
            // EnumType = the enum type for Enum fields
            //
            // SqlIdColumnName : column name and table for the id
            // SqlColorColumnName : the column and table that represents the background color for this cell if any
            // SqlValueColumnName : column name and table for the value (displayed value)
            //
            //** IMPORTANT ** all column names that refer to a textual description portion of the row or foriegn table
            //must be list aliased as "name"

            FieldDefinitions = new List<DataListFieldDefinition>();

            //WorkOrderItemTaskTaskID
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTaskTaskID", FieldKey = "WorkOrderItemTaskTaskID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.PMItemTask, SqlIdColumnName = "apmitemtask.id", SqlValueColumnName = "apmitemtask.task", IsRowId = true });

            //WorkOrderItemTaskSequence
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemTaskSequence", AType = AyaType.PMItemTask, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "apmitemtask.id", SqlValueColumnName = "apmitemtask.sequence" });

            //WorkOrderItemTaskWorkOrderItemTaskCompletionType
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType", FieldKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType", UiFieldDataType = UiFieldDataType.Enum, EnumType = StringUtil.TrimTypeName(typeof(AyaNova.Biz.WorkOrderItemTaskCompletionType).ToString()), SqlValueColumnName = "apmitemtask.status" });

            //WorkOrderItemTaskUser
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTaskUser", FieldKey = "WorkOrderItemTaskUser", UiFieldDataType = UiFieldDataType.String, AType = AyaType.User, SqlIdColumnName = "apmitemtask.completedbyuserid", SqlValueColumnName = "auser.name" });

            //WorkOrderItemTaskCompletedDate
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTaskCompletedDate", FieldKey = "WorkOrderItemTaskCompletedDate", AType = AyaType.PMItemTask, UiFieldDataType = UiFieldDataType.Date, SqlIdColumnName = "apmitemtask.id", SqlValueColumnName = "apmitemtask.completeddate" });


            //================================================================
            //hidden columns to enable client to do navigation
            // comma separated
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metapmitemtaskid", UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = "apmitemtask.id", SqlValueColumnName = "apmitemtask.id", IsMeta = true });


            //WorkOrderItemSummary
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemSummary", FieldKey = "WorkOrderItemSummary", AType = AyaType.PMItem, UiFieldDataType = UiFieldDataType.String, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.notes" });

            //WorkOrderItemSequence
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Sequence", FieldKey = "WorkOrderItemSequence", AType = AyaType.PMItem, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.sequence" });

            //WorkOrderItemTechNotes
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTechNotes", FieldKey = "WorkOrderItemTechNotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apmitem.technotes" });

            //WorkOrderItemTags
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemTags", FieldKey = "WorkOrderItemTags", UiFieldDataType = UiFieldDataType.StringArray, SqlValueColumnName = "apmitem.tags" });

            //WorkOrderItemWorkOrderStatusID
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWorkOrderStatusID", FieldKey = "WorkOrderItemWorkOrderStatusID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemStatus, SqlIdColumnName = "apmitem.workorderitemstatusid", SqlColorColumnName = "aworkorderitemstatus.color", SqlValueColumnName = "aworkorderitemstatus.name" });

            //WorkOrderItemPriorityID
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemPriorityID", FieldKey = "WorkOrderItemPriorityID", UiFieldDataType = UiFieldDataType.String, AType = AyaType.WorkOrderItemPriority, SqlIdColumnName = "apmitem.workorderitempriorityid", SqlColorColumnName = "aworkorderitempriority.color", SqlValueColumnName = "aworkorderitempriority.name" });

            //WorkOrderItemRequestDate
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemRequestDate", FieldKey = "WorkOrderItemRequestDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apmitem.requestdate" });

            //WorkOrderItemWarrantyService
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemWarrantyService", FieldKey = "WorkOrderItemWarrantyService", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apmitem.warrantyservice" });

            //WorkOrderItemCustom1
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom2
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom3
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom4
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom5
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom6
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom7
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom8
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom9
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom10
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom11
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom12
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom13
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom14
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom15
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //WorkOrderItemCustom16
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });

            //================================================================
            //hidden columns to enable client to do navigation
            // comma separated
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "metapmitemid", UiFieldDataType = UiFieldDataType.Long, SqlIdColumnName = "apmitem.id", SqlValueColumnName = "apmitem.id", IsMeta = true });


            //PMSerialNumber
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMSerialNumber", FieldKey = "PMSerialNumber", AType = AyaType.PM, UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "apm.id", SqlValueColumnName = "apm.serial" });

            //PMStopGeneratingDate
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMStopGeneratingDate", FieldKey = "PMStopGeneratingDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.stopgeneratingdate" });

            //Active
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Active", FieldKey = "pmactive", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.active" });

            //PMNextServiceDate
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMNextServiceDate", FieldKey = "PMNextServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.nextservicedate" });

            //PMNextWoGenerateDate
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "PMNextWoGenerateDate", FieldKey = "PMNextWoGenerateDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "apm.generatedate" });

            //Customer
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Customer", TKey = "Customer", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });

            //HeadOffice
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "HeadOffice", FieldKey = "workorderheadoffice", UiFieldDataType = UiFieldDataType.String, AType = AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });

            //WorkOrderSummary
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderSummary", FieldKey = "workordernotes", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.notes" });

            //WorkOrderTags
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Tags", FieldKey = "workordertags", UiFieldDataType = UiFieldDataType.StringArray, SqlValueColumnName = "apm.tags" });

            //WorkOrderProject
            FieldDefinitions.Add(new DataListFieldDefinition { FieldKey = "Project", TKey = "Project", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Project, SqlIdColumnName = "aproject.id", SqlValueColumnName = "aproject.name" });

            //WorkOrderContract
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "Contract", FieldKey = "Contract", UiFieldDataType = UiFieldDataType.String, AType = AyaType.Contract, SqlIdColumnName = "acontract.id", SqlValueColumnName = "acontract.name" });

            //WorkOrderInternalReferenceNumber
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderInternalReferenceNumber", FieldKey = "WorkOrderInternalReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.internalreferencenumber" });

            //WorkOrderCustomerReferenceNumber
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerReferenceNumber", FieldKey = "WorkOrderCustomerReferenceNumber", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.customerreferencenumber" });

            //WorkOrderCustomerContactName
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustomerContactName", FieldKey = "WorkOrderCustomerContactName", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.customercontactname" });

            //WorkOrderOnsite
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderOnsite", FieldKey = "WorkOrderOnsite", UiFieldDataType = UiFieldDataType.Bool, SqlValueColumnName = "apm.onsite" });

            //AddressPostalDeliveryAddress
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalDeliveryAddress", FieldKey = "workorderpostaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postaddress" });

            //AddressPostalCity
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCity", FieldKey = "workorderpostcity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcity" });

            //AddressPostalStateProv
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalStateProv", FieldKey = "workorderpostregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postregion" });

            //AddressPostalCountry
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalCountry", FieldKey = "workorderpostcountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcountry" });

            //AddressPostalPostal
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostalPostal", FieldKey = "workorderpostcode", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.postcode" });

            //AddressDeliveryAddress
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressDeliveryAddress", FieldKey = "workorderaddress", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.address" });

            //AddressCity
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCity", FieldKey = "workordercity", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.city" });

            //AddressStateProv
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressStateProv", FieldKey = "workorderregion", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.region" });

            //AddressCountry
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressCountry", FieldKey = "workordercountry", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.country" });

            //AddressPostal
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressPostal", FieldKey = "workorderaddresspostal", UiFieldDataType = UiFieldDataType.String, SqlValueColumnName = "apm.addresspostal" });

            //AddressLatitude
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLatitude", FieldKey = "workorderlatitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.latitude" });

            //AddressLongitude
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "AddressLongitude", FieldKey = "workorderlongitude", UiFieldDataType = UiFieldDataType.Decimal, SqlValueColumnName = "apm.longitude" });

            //WorkOrderCustom1
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom2
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom3
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom4
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom5
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom6
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom7
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom8
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom9
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom10
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom11
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom12
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom13
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom14
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom15
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

            //WorkOrderCustom16
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });


        }//------------------------------------------------


        /// <summary>
        /// Returns criteria that are always applied on top of whatever the client sends. The same
        /// single criterion is built for every caller, whatever the user, roles or client criteria.
        /// This keeps the list limited to rows that really have a task, even though the left joins
        /// also return taskless PMs and items.
        /// </summary>
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            // A fresh list is built on each call, so changing it cannot affect another request's
            // criteria.
            List<AyaNova.Models.DataListFilterOption> fl = new List<AyaNova.Models.DataListFilterOption>();

            // A single filter option, tested against one column.
            AyaNova.Models.DataListFilterOption fo = new AyaNova.Models.DataListFilterOption();
            // This must match the FieldKey of the hidden Meta column defined in the constructor,
            // which maps to apmitemtask.id. If that FieldKey is renamed and this string is not,
            // the filter no longer points at the task id and taskless rows come back into the
            // list.
            fo.Column = "metapmitemtaskid";
            // "*NULL*" combined with "!=" asks for rows whose task id is not null. Those are
            // exactly the rows where the left join to apmitemtask found a task. A PM with no
            // items, or an item with no tasks, therefore never shows up as an empty row in this
            // list.
            fo.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = "*NULL*", op = "!=" });

            //and this always needs to be done
            fl.Add(fo);
            // The list always holds exactly one option, never zero, so every request for this list
            // is filtered.
            return fl;
        }
    }
}
