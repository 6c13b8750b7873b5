/*
 * Defines a list of work order schedule rows, with one row for each scheduled-user record, built
 * from the work order view left-joined to work order status, customer, items, item status and
 * priority, and scheduled users. The constructor only sets inherited DataListProcessingBase
 * members: the SQL FROM clause, the allowed roles, the default columns and sort, and the field
 * definitions that map each FieldKey to SQL columns. DataListInternalCriteria then adds
 * server-side filters. It always drops rows that have no scheduled-user record. When the client
 * criteria is "id,AType" naming a user with a nonzero id, it also narrows the list to that user's
 * rows. Those filters point at the meta fields by FieldKey, so the keys and the filter Column
 * strings must stay identical.
 */
using AyaNova.Util;
using System.Linq;
using AyaNova.Models;
using AyaNova.Biz;
using System.Collections.Generic;


namespace AyaNova.DataList
{
    /// <summary>
    /// Implementing IDataListInternalCriteria is what attaches the filters built in
    /// DataListInternalCriteria. The rest of the list's setup is plain property assignment in the
    /// constructor.
    /// </summary>
    internal class SchedulePersonalWorkOrderDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// All configuration here is assignment to inherited members. The order of the
        /// FieldDefinitions.Add calls sets the order of entries in the definitions list.
        /// </summary>
        public SchedulePersonalWorkOrderDataList(long translationId)
        {
            // Must be set before the GetRoleSet call below, which reads it to pick the work order
            // role set.
            DefaultListAType = AyaType.WorkOrder;


            // Every join is a LEFT JOIN, so a work order with no items, or an item with no
            // scheduled user, still yields a row with null scheduled-user columns. The internal
            // criteria filter removes those rows. Items and scheduled users fan out: a work order
            // with two items, each with one scheduled user, gives two rows. The trailing space in
            // each fragment keeps the concatenated joins apart.
            SQLFrom = "from viewworkorder "
                + "left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) "
                + "left join acustomer on (viewworkorder.customerid=acustomer.id) "
                + "left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid "
                + "left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) "
                + "left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) "
                + "left join aworkorderitemscheduleduser on aworkorderitem.id=aworkorderitemscheduleduser.workorderitemid ";

            // The role set of the list's base type, read just after DefaultListAType is assigned.
            var rs = BizRoles.GetRoleSet(DefaultListAType);
            // Bitwise OR merges the two role flag sets. Roles allowed to read full work order
            // records and roles allowed to change them both end up in AllowedRoles.
            AllowedRoles = rs.ReadFullRecord | rs.Change;

            // Each key here must match a FieldKey in FieldDefinitions. All four do: the serial
            // number, the customer, and the two scheduled-user dates.
            DefaultColumns =
            new List<string>
            {
                //these are visible when entering view state
                "WorkOrderSerialNumber",
                
                
                "Customer",
                "WorkOrderItemScheduledUserStartDate",
                "WorkOrderItemScheduledUserStopDate",
            };

            // One sort entry, keyed by the FieldKey of the scheduled-user start date, with "+" as
            // its direction value.
            DefaultSortBy = new Dictionary<string, string>
            {//sort and direction for display in view state
                {"WorkOrderItemScheduledUserStartDate","+" }
            };


            // Each definition ties a FieldKey, which column lists, sorting and filters refer to,
            // to a TKey for translation and to SQL columns. SqlValueColumnName gives the shown
            // value, SqlIdColumnName the id of the linked record of type AType, and
            // SqlColorColumnName an optional color.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // IsRowId is set only here, so each row is identified by
            // aworkorderitemscheduleduser.id. The stop date and estimated quantity fields carry
            // the same id as their linked id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemScheduledUserStartDate",
                FieldKey = "WorkOrderItemScheduledUserStartDate",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.Date,
                SqlIdColumnName = "aworkorderitemscheduleduser.id",
                SqlValueColumnName = "aworkorderitemscheduleduser.startdate",
                IsRowId = true
            });
            // Uses the same scheduled-user id as the start date, so both dates link to the same
            // scheduled-user record.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemScheduledUserStopDate",
                FieldKey = "WorkOrderItemScheduledUserStopDate",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.Date,
                SqlIdColumnName = "aworkorderitemscheduleduser.id",
                SqlValueColumnName = "aworkorderitemscheduleduser.stopdate",
            });
            // Displays a user name but links through aworkorderitemscheduleduser.userid, with
            // AType User.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemScheduledUserUserID",
                FieldKey = "WorkOrderItemScheduledUserUserID",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.User,
                SqlIdColumnName = "aworkorderitemscheduleduser.userid",
                SqlValueColumnName = "auser.name",
            });
            // Follows the same pattern for the service rate: the id is the foreign key on the
            // scheduled-user row, and the shown value is the rate's name.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemScheduledUserServiceRateID",
                FieldKey = "WorkOrderItemScheduledUserServiceRateID",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.ServiceRate,
                SqlIdColumnName = "aworkorderitemscheduleduser.servicerateid",
                SqlValueColumnName = "aservicerate.name",
            });
            // Decimal quantity on the scheduled-user record, linked by that record's own id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemScheduledUserEstimatedQuantity",
                FieldKey = "WorkOrderItemScheduledUserEstimatedQuantity",
                AType = AyaType.WorkOrderItemScheduledUser,
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlIdColumnName = "aworkorderitemscheduleduser.id",
                SqlValueColumnName = "aworkorderitemscheduleduser.estimatedquantity",
            });
            //used for help with returned data processing
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metawoitemscheduserid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aworkorderitemscheduleduser.id",
                SqlValueColumnName = "aworkorderitemscheduleduser.id",
                IsMeta = true
            });
            // Meta field that DataListInternalCriteria filters on by the key "metauser", just as
            // it uses metawoitemscheduserid above. Both its id and value are the scheduled user's
            // userid, so the equality filter compares a raw user id, not a name. Renaming either
            // key breaks the matching filter.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metauser",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aworkorderitemscheduleduser.userid",
                SqlValueColumnName = "aworkorderitemscheduleduser.userid",
                IsMeta = true
            });


            // Exposes the item's notes column under the WorkOrderItemSummary key, linked to the
            // work order item.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.String,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.notes",
            });
            // TKey and FieldKey differ here. "Sequence" is only the translation key, while column
            // lists, sorting and filters must use WorkOrderItemSequence.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Long,
                SqlIdColumnName = "aworkorderitem.id",
                SqlValueColumnName = "aworkorderitem.sequence",
            });
            // Has no SqlIdColumnName, like the tags, request date and warranty fields below, so it
            // is a plain value with no linked record.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "aworkorderitem.technotes",
            });
            // Item-level tags. The work order's own tags appear separately under the workordertags
            // key.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aworkorderitem.tags",
            });

            // Despite the key name, the value and color come from the item status table, joined on
            // aworkorderitem.workorderitemstatusid. Because of the LEFT JOIN, an item with no
            // status shows null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "aworkorderitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name",
            });
            // Priority name and color come from aworkorderitempriority, joined the same way as the
            // item status above.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "aworkorderitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name",
            });
            // Item-level request date, separate from the work order's service date further down.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aworkorderitem.requestdate",
            });
            // Bool read directly from the item's warrantyservice column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aworkorderitem.warrantyservice",
            });
            //CUSTOM FIELDS
            //These are mapped in the code against the customfields json column in c#
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            // Custom fields 2 to 16 repeat the first one's pattern. Each reads the whole
            // aworkorderitem.customfields column and is neither filterable nor sortable, so only
            // the TKey and FieldKey number tell them apart.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });
            // The last custom field. All sixteen share TKeySection "WorkOrderItem".
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "aworkorderitem.customfields", TKeySection = "WorkOrderItem" });






            // Work order header fields start here. The serial is a Long linked by
            // viewworkorder.id, and it is the first default column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderSerialNumber",
                FieldKey = "WorkOrderSerialNumber",
                AType = AyaType.WorkOrder,
                UiFieldDataType = UiFieldDataType.Long,
                SqlIdColumnName = "viewworkorder.id",
                SqlValueColumnName = "viewworkorder.serial",
            });

            // Customer name from the acustomer LEFT JOIN. A work order with no customer still
            // appears, with a null name.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name",
            });
            // Linked by aheadoffice.id with AType HeadOffice. Its FieldKey, workorderheadoffice,
            // differs from its TKey, and column lists must use the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name",
            });
            // Header status comes from viewworkorder.laststatusid, joined to aworkorderstatus in
            // SQLFrom, together with its color. It is separate from the item status defined above.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderStatus",
                FieldKey = "WorkOrderStatus",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.WorkOrderStatus,
                SqlIdColumnName = "viewworkorder.laststatusid",
                SqlColorColumnName = "aworkorderstatus.color",
                SqlValueColumnName = "aworkorderstatus.name",
            });
            // The work order notes column is shown with the WorkOrderSummary translation key but
            // referenced by the workordernotes FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.notes",
            });

            // Header tags under the workordertags key, separate from the item tags.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "viewworkorder.tags",
            });

            // Project name with AType Project, linked by aproject.id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name",
            });

            // Contract name with AType Contract, linked by acontract.id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.String,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name",
            });

            // This and the header fields after it up to the onsite flag are value-only columns
            // read directly from viewworkorder, with no linked id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.internalreferencenumber",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.customerreferencenumber",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.customercontactname",
            });
            // Work order service date, separate from the item's request date.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderServiceDate",
                FieldKey = "WorkOrderServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "viewworkorder.servicedate",
            });
            // The close-by label maps to the view's completebydate column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCloseByDate",
                FieldKey = "WorkOrderCloseByDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "viewworkorder.completebydate",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderInvoiceNumber",
                FieldKey = "WorkOrderInvoiceNumber",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.invoicenumber",
            });
            // Bool flag read directly from the view's onsite column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "viewworkorder.onsite",
            });

            //- PostAddress
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.postaddress",
            });
            // The postal address parts continue from the street line just above, each read from
            // its own view column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.postcity",
            });
            // The SQL column is postregion, while the translation key calls it StateProv.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.postregion",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.postcountry",
            });
            // The postal-address code column is postcode. The physical address below uses
            // addresspostal instead.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.postcode",
            });

            //- Physical address
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.address",
            });
            // Physical address parts follow the same value-only pattern as the postal ones.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.city",
            });
            // The physical region maps to the StateProv translation key.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.region",
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.country",
            });
            // Postal code of the physical address, kept apart from workorderpostcode above.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.String,
                SqlValueColumnName = "viewworkorder.addresspostal",
            });

            // Latitude is typed Decimal and read directly from the view.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "viewworkorder.latitude",
            });




        }


        //
        // Summary:
        //     Allows server code to tack on criteria that will be appended to user criteria
        //     using an AND for each clause, useful for returning only a subset to a user e.g.
        //     for having lists that return for a specific context like a single user's schedule
        //
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AyaNova.Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            // Collects the server-side filters. Each entry is one DataListFilterOption whose
            // Column must equal a FieldKey defined in the constructor.
            var extraCriterias = new List<AyaNova.Models.DataListFilterOption>();

            //only rows that have a scheduled user record
            var filter = new AyaNova.Models.DataListFilterOption { Column = "metawoitemscheduserid" };
            //NOTE: NUll has to be string so that the parsing of void null is successful by data query build method
            filter.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = "*NULL*", op = "!=" });
            // Added before any parsing, so every return path, including those for malformed
            // clientCriteria, keeps rows without a scheduled-user record out.
            extraCriterias.Add(filter);

            //Expect clientCriteria to be long "id,AType" 

            var value = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();

            // A null or empty clientCriteria becomes "" and splits to one empty element. Length is
            // then 1, and only the scheduled-user filter is returned. Elements after the second
            // are ignored.
            if (value.Length > 1)
            {
                // Holds the parsed second element. It stays 0 if parsing fails, but that path
                // returns at once.
                int atype = 0;
                // The trimmed second element must parse as an int. Text such as a type name fails
                // and returns just the first filter.
                if (!int.TryParse(value[1], out atype))
                    return extraCriterias;

                // Casting an int to an enum does not fail in C#, even for values with no named
                // member. Such values are rejected by the User check next.
                var type = (AyaType)atype;

                //only for user
                if (type != AyaType.User)
                    return extraCriterias;

                //id zero is invalid
                long id = 0;
                // The first element is parsed as a long only to validate it. Negative values pass
                // both this and the zero check.
                if (!long.TryParse(value[0], out id))
                    return extraCriterias;
                // A zero id is rejected, so criteria whose first element is "0" return only the
                // scheduled-user filter.
                if (id == 0)
                    return extraCriterias;

                // Reached only for a valid nonzero id with the User type, since every other case
                // has already returned.
                if (type == AyaType.User)
                {
                    // Filters on the metauser meta field, which maps to
                    // aworkorderitemscheduleduser.userid.
                    filter = new AyaNova.Models.DataListFilterOption { Column = "metauser" };
                    // Passes the trimmed text of the first element rather than the parsed id, as a
                    // string like the *NULL* marker above. For a first element of " 42 ", the
                    // value sent is "42".
                    filter.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = value[0], op = "=" });
                    // Both filters now go back together, so the list shows only scheduled rows for
                    // that one user.
                    extraCriterias.Add(filter);
                }
            }

            // Returns one filter when there was no second element, or two when the criteria named
            // a valid user.
            return extraCriterias;
        }
    }//eoc
}//eons
