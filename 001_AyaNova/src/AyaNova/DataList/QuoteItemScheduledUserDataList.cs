/*
 * Builds a data list whose rows are users scheduled on quote items, with the quote, its customer,
 * project, contract, status and item details beside each row. The constructor fills the members
 * inherited from DataListProcessingBase: the SQL from-clause, the allowed roles, the default
 * columns and sort, and one DataListFieldDefinition per selectable column, each tying a FieldKey
 * to the SQL columns it reads. DataListInternalCriteria adds server-side filters on top of any
 * client filter. It always hides rows that have no scheduled user, and it can also narrow the list
 * to one user when the client sends an "id,type" criteria string. The meta fields
 * metaquoteitemscheduserid and metauser exist so that these filters have columns to name, so their
 * FieldKeys must match the strings used in that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;

namespace AyaNova.DataList
{
    /// <summary>
    /// Implements IDataListInternalCriteria, so besides its column definitions it supplies the
    /// extra filters built in DataListInternalCriteria.
    /// </summary>
    internal class QuoteItemScheduledUserDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// The constructor does all setup; it only assigns inherited members and adds field
        /// definitions, and it does not use translationId.
        /// </summary>
        public QuoteItemScheduledUserDataList(long translationId)
        {
            //## SQLFFROM 
            //Need sql here to join
            DefaultListAType = AyaType.Quote;
            // Every join is a left join starting from aquote, so one row is produced per quote,
            // item and scheduled user combination. For example, a quote with two items, each with
            // three scheduled users, yields six rows. A quote with no items, or an item with no
            // scheduled users, still yields one row with nulls in the later columns. auser is
            // joined twice, so the preparer's join uses the alias aprepuser to keep the two apart.
            // The scheduled user's join keeps the plain name auser, which the field definitions
            // read as auser.name.
            SQLFrom = "from aquote "
                + "left join aquotestatus on (aquote.laststatusid = aquotestatus.id) "
                + "left join acustomer on (aquote.customerid = acustomer.id) "
                + "left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) "
                + "left join aproject on (aquote.projectid = aproject.id) "
                + "left join auser as aprepuser on (aquote.preparedbyid = aprepuser.id) "
                + "left join acontract on (aquote.contractid = acontract.id)"
                + "left join aquoteitem on aquote.id=aquoteitem.quoteid "
                + "left join aworkorderitemstatus on (aquoteitem.workorderitemstatusid = aworkorderitemstatus.id) "
                + "left join aworkorderitempriority on (aquoteitem.workorderitempriorityid = aworkorderitempriority.id) "
                + "left join aquoteitemscheduleduser on aquoteitem.id=aquoteitemscheduleduser.quoteitemid "
                + "left join auser on (aquoteitemscheduleduser.userid=auser.id) "
                + "left join aservicerate on (aquoteitemscheduleduser.servicerateid=aservicerate.id) "
                ;

            //Get default roles for this object (can always override for custom list)
            var rolesMe = BizRoles.GetRoleSet(DefaultListAType);
            // The two role sets are combined with a bitwise OR, so a user holding either full-read
            // or change rights on quotes may use the list.
            AllowedRoles = rolesMe.ReadFullRecord | rolesMe.Change;
            //## DEFAULT COLUMNS IN ORDER AS THEY IF NOT MODIFIED BY USER
            //Use tobj field key names
            DefaultColumns = new List<string>() {
                "QuoteSerialNumber"
            ,"WorkOrderItemSequence"
            ,"WorkOrderItemSummary"
            ,"Customer"
            ,"QuoteQuoteRequestDate"
            ,"WorkOrderItemScheduledUserUserID"
            ,"WorkOrderItemScheduledUserStartDate"
            ,"WorkOrderItemScheduledUserStopDate"
            ,"WorkOrderItemScheduledUserServiceRateID"
            ,"WorkOrderItemScheduledUserEstimatedQuantity"

    };

            // Each key must be a FieldKey defined below, and the "+" or "-" sign sets the sort
            // direction for that column. The sort runs by quote serial, then item sequence, then
            // start date, then scheduled user.
            DefaultSortBy = new Dictionary<string, string>() {
                { "QuoteSerialNumber", "-" },
                { "WorkOrderItemSequence", "+" },
                 { "WorkOrderItemScheduledUserStartDate", "-" },
                  { "WorkOrderItemScheduledUserUserID", "+" }
            };


            // Every string in DefaultColumns, DefaultSortBy and the filter Column values must
            // match one of the FieldKey values added to this list.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // This is the only field marked IsRowId, so the scheduled-user record id identifies
            // each row. That fits the join, which gives one row per scheduled user.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemScheduledUserStartDate",
                FieldKey = "WorkOrderItemScheduledUserStartDate",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlIdColumnName = "aquoteitemscheduleduser.id",
                SqlValueColumnName = "aquoteitemscheduleduser.startdate",
                IsRowId = true
            });

            // Same id column as the start date, so both date columns point at the same
            // scheduled-user record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemScheduledUserStopDate",
                FieldKey = "WorkOrderItemScheduledUserStopDate",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlIdColumnName = "aquoteitemscheduleduser.id",
                SqlValueColumnName = "aquoteitemscheduleduser.stopdate",
            });

            // Displays the user's name from the auser join but carries
            // aquoteitemscheduleduser.userid as its id with type User. The value is null when the
            // user id matches no user row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemScheduledUserUserID",
                FieldKey = "WorkOrderItemScheduledUserUserID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.User,
                SqlIdColumnName = "aquoteitemscheduleduser.userid",
                SqlValueColumnName = "auser.name",
            });

            // Same pattern as the user column: the rate name is shown while the service rate id is
            // carried, and both are null when no rate is set.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemScheduledUserServiceRateID",
                FieldKey = "WorkOrderItemScheduledUserServiceRateID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.ServiceRate,
                SqlIdColumnName = "aquoteitemscheduleduser.servicerateid",
                SqlValueColumnName = "aservicerate.name",
            });

            // A Float value that links back to the scheduled-user record through its id.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemScheduledUserEstimatedQuantity",
                FieldKey = "WorkOrderItemScheduledUserEstimatedQuantity",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.Float,
                SqlIdColumnName = "aquoteitemscheduleduser.id",
                SqlValueColumnName = "aquoteitemscheduleduser.estimatedquantity",

            });

            // Hidden internal id of the scheduled-user record. DataListInternalCriteria filters on
            // this FieldKey by name, so renaming it breaks the rule that hides rows without a
            // scheduled user.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metaquoteitemscheduserid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aquoteitemscheduleduser.id",
                SqlValueColumnName = "aquoteitemscheduleduser.id",
                IsMeta = true,
            });

            // Hidden copy of the scheduled user's id, used as the column for the single-user
            // filter in DataListInternalCriteria.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metauser",//THIS IS FOR CUSTOM FILTERING, DONT REMOVE!
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aquoteitemscheduleduser.userid",
                SqlValueColumnName = "aquoteitemscheduleduser.userid",
                IsMeta = true,
            });

            // The item summary is read from the item's notes column and links to the quote item
            // through aquoteitem.id.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.notes",
            });

            // Here the TKey differs from the FieldKey. DefaultColumns and DefaultSortBy refer to
            // the FieldKey "WorkOrderItemSequence", not the TKey.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.sequence",
            });

            // Value-only column with no id column and no type, so it displays text but does not
            // link to a record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquoteitem.technotes",
            });

            // Tags column read from the quote item; the quote's own tags are a separate field
            // further down.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aquoteitem.tags",
            });

            // Status name plus its colour column, both from the aworkorderitemstatus join on the
            // item's status id. They are null when the item has no status.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aquoteitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name",
            });

            // Priority follows the same name, colour and id pattern as item status, through the
            // aworkorderitempriority join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aquoteitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name",
            });

            // The item's own request date; the quote-level request date is the separate
            // QuoteQuoteRequestDate field.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aquoteitem.requestdate",
            });

            // Bool value read directly from the quote item with no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aquoteitem.warrantyservice",
            });

            // The sixteen item custom fields all read the same aquoteitem.customfields column and
            // differ only by FieldKey. They are neither filterable nor sortable, and TKeySection
            // groups them under WorkOrderItem.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom1",
                FieldKey = "workorderitemcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            // Second of the sixteen item custom fields; it follows the same pattern as the first,
            // differing only in number.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom2",
                FieldKey = "workorderitemcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom3",
                FieldKey = "workorderitemcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom4",
                FieldKey = "workorderitemcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            // The number in each FieldKey is what tells one custom field from another, since all
            // sixteen share one column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom5",
                FieldKey = "workorderitemcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom6",
                FieldKey = "workorderitemcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom7",
                FieldKey = "workorderitemcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom8",
                FieldKey = "workorderitemcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom9",
                FieldKey = "workorderitemcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom10",
                FieldKey = "workorderitemcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom11",
                FieldKey = "workorderitemcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom12",
                FieldKey = "workorderitemcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom13",
                FieldKey = "workorderitemcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom14",
                FieldKey = "workorderitemcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom15",
                FieldKey = "workorderitemcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });


            // Last item custom field; a seventeenth would need another definition like these.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemCustom16",
                FieldKey = "workorderitemcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquoteitem.customfields",
                TKeySection = "WorkOrderItem"
            });



            // Hidden internal id of the quote item. It stays null on rows from quotes with no
            // items.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metaquoteitemid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aquoteitem.id",
                SqlValueColumnName = "aquoteitem.id",
                IsMeta = true,
            });

            // Shows the quote's serial number and carries aquote.id, so the value links to the
            // quote itself.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteSerialNumber",
                FieldKey = "QuoteSerialNumber",
                AType = AyaType.Quote,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "aquote.id",
                SqlValueColumnName = "aquote.serial",
            });

            // Customer name and id from the acustomer join on aquote.customerid.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Customer",
                FieldKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name",
            });

            // Reached in two hops, aquote to acustomer to aheadoffice, so it is null when the
            // quote has no customer or the customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });

            // Reads the name through the aprepuser alias, not auser. auser here holds the
            // scheduled user, so using it would show the wrong person.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuotePreparedByID",
                FieldKey = "QuotePreparedByID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.User,
                SqlIdColumnName = "aquote.preparedbyid",
                SqlValueColumnName = "aprepuser.name",
            });

            // Status comes from aquote.laststatusid, with the name and colour taken from the
            // aquotestatus join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteQuoteStatusType",
                FieldKey = "QuoteQuoteStatusType",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.QuoteStatus,
                SqlIdColumnName = "aquote.laststatusid",
                SqlColorColumnName = "aquotestatus.color",
                SqlValueColumnName = "aquotestatus.name"
            });

            // The FieldKey says workorder, but the value comes from the quote's notes column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.notes"
            });

            // Quote-level tags, separate from the item tags column defined earlier.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aquote.tags"
            });

            // Project name and id from the aproject join; null when the quote has no project.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Project",
                FieldKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name",
            });

            // Contract name and id from the acontract join; null when the quote has no contract.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name",
            });

            // Plain text read from the quote row with no link; the two reference-number fields
            // differ only in source column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.internalreferencenumber",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customerreferencenumber",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.customercontactname",
            });

            // Quote request date from aquote.requested. It is one of the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteQuoteRequestDate",
                FieldKey = "QuoteQuoteRequestDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.requested",
            });

            // The quote date columns from here to QuoteDateApproved are plain DateTime values with
            // no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteValidUntilDate",
                FieldKey = "QuoteValidUntilDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.validuntil",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteDateSubmitted",
                FieldKey = "QuoteDateSubmitted",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.submitted",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteDateApproved",
                FieldKey = "QuoteDateApproved",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "aquote.approved",
            });

            // Introduction text read straight from the quote row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "QuoteIntroduction",
                FieldKey = "QuoteIntroduction",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.introduction",
            });

            // Bool value from the quote row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aquote.onsite",
            });

            // First of the postal-address fields (post*), which are kept separate from the
            // street-address fields that begin at AddressDeliveryAddress.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postaddress"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcity"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postregion"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcountry"
            });

            // The postal code of the postal address; the street address's code is the later
            // workorderaddresspostal field.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.postcode"
            });

            // Street-address fields begin here, reading aquote.address, city, region, country and
            // addresspostal.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.address"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.city"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.region"
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.country"
            });

            // Postal code of the street address, not the postal address above.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aquote.addresspostal"
            });

            // Latitude and longitude are Float, so they take numeric filters, unlike the text
            // address fields.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Float,
                SqlValueColumnName = "aquote.latitude",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Float,
                SqlValueColumnName = "aquote.longitude",
            });

            // The sixteen quote custom fields read aquote.customfields and, unlike the item custom
            // fields, set no TKeySection. They are neither filterable nor sortable.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom1",
                FieldKey = "workordercustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            // Same pattern as the first quote custom field; only the number in TKey and FieldKey
            // changes.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom2",
                FieldKey = "workordercustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom3",
                FieldKey = "workordercustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom4",
                FieldKey = "workordercustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom5",
                FieldKey = "workordercustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom6",
                FieldKey = "workordercustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom7",
                FieldKey = "workordercustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom8",
                FieldKey = "workordercustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom9",
                FieldKey = "workordercustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            // Tenth quote custom field; like the rest it depends on the number in its FieldKey,
            // since all share one column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom10",
                FieldKey = "workordercustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom11",
                FieldKey = "workordercustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom12",
                FieldKey = "workordercustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom13",
                FieldKey = "workordercustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom14",
                FieldKey = "workordercustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom15",
                FieldKey = "workordercustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });


            // Last quote custom field.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustom16",
                FieldKey = "workordercustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aquote.customfields"
            });

        }

        /// <summary>
        /// Returns filters that are applied in addition to whatever the client chose. currentUserId
        /// and userRoles are not read; only clientCriteria affects the result. The first filter is
        /// always present, and a second one on metauser is added only when clientCriteria names a
        /// User with a non-zero id.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            //Client wants to filter on current user only?
            //This: X,Y
            // x is id
            // y is aType
            // Exanple: 3,3  
            // 3 is current user id and 3 is ayatype for user
            var retval = new List<DataListFilterOption>();

            //Limit list to work orders WITH users only, no sense in showing otherwise:
            retval.Add(new DataListFilterOption()
            {
                Column = "metaquoteitemscheduserid",
                Items = {
                        new DataListColumnFilter()
                        {
                            // Filters on metaquoteitemscheduserid, which the left joins leave null
                            // for items with no scheduled user and for quotes with no items, so
                            // those rows are excluded.
                            value = "*NULL*", op = "!=",
                        }
                    }
            });


            // Holds the comma-separated parts of clientCriteria after trimming.
            string[] arCriteria;
            // A null criteria string is treated as empty, so Split returns one empty element and
            // the length check below skips all further work. Trimming means " 3 , 3 " gives "3"
            // and "3". Any parts beyond the second are ignored.
            arCriteria = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // Fewer than two parts means no user filter, so only the always-present filter is
            // returned.
            if (arCriteria.Length > 1)//we have something to do
            {
                // Holds the parsed type number from the second part.
                int iAType;
                // A second part that is not an integer, such as "3,x", returns only the base
                // filter.
                if (!int.TryParse(arCriteria[1], out iAType))
                    return retval;

                // The cast accepts any integer even if AyaType defines no such value, so the next
                // check is what limits the type to User.
                AyaType oAyatype = (AyaType)iAType;

                // Any type other than User leaves the list unfiltered by user.
                if (oAyatype != AyaType.User)
                    return retval;

                // Holds the record id from the first part; it stays 0 if parsing fails.
                long objId = 0;
                // An id that does not parse as a long, such as "abc,3", returns only the base
                // filter.
                if (!long.TryParse(arCriteria[0], out objId))
                    return retval;

                // Zero is rejected, so "0,3" adds no user filter. A negative number still passes
                // these checks.
                if (objId == 0)
                    return retval;

                // At this point the type is already known to be User, so the block always runs for
                // input that got this far.
                if (oAyatype == AyaType.User)
                {
                    // The user filter goes on metauser, the hidden copy of
                    // aquoteitemscheduleduser.userid. With input "3,3", only rows whose scheduled
                    // user has id 3 remain.
                    retval.Add(new DataListFilterOption()
                    {
                        Column = "metauser",
                        Items = {
                        new DataListColumnFilter()
                        {
                            // Passes the trimmed text of the first part, not the parsed objId.
                            // That text has already been checked to parse as a non-zero long.
                            value = arCriteria[0], op = "=",
                        }
                    }
                    });
                    // Returns with two filters: the non-null scheduled-user rule and the
                    // single-user rule.
                    return retval;
                }
            }

            // Reached when clientCriteria has fewer than two parts, so only the scheduled-user
            // rule applies.
            return retval;
        }

    }//eoc
}//eons
