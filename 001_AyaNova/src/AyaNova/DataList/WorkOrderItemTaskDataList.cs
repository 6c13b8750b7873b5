/*
 * Defines a list of work order item tasks in which each row is one task, read from a FROM clause.
 * That clause left-joins the work order view to its items, then to those items' tasks, and out to
 * work order status, item status, priority, customer, head office, project, contract and the user
 * who completed the task. The constructor fills the inherited settings: default type, FROM text,
 * allowed roles, default columns, default sort and a catalogue of field definitions. Each
 * definition maps a field key to SQL value, id and color columns. DataListInternalCriteria adds
 * one fixed filter on a meta task id column, aimed at join rows that have no task. Default column
 * and sort entries name field keys from the catalogue, so renaming a field key means editing both
 * places.
 */
using System;
using Newtonsoft.Json;
using AyaNova.Biz;
using System.Collections.Generic;
namespace AyaNova.DataList
{

/// <summary>
/// Besides the processing base, the class implements the internal criteria interface, so it adds
/// filter conditions of its own to whatever the client requests.
/// </summary>
class WorkOrderItemTaskDataList : DataListProcessingBase, IDataListInternalCriteria
{
    /// <summary>
    /// Builds the whole definition on every construction and caches nothing, so each instance gets
    /// fresh column, sort and field collections. The default columns and the sort keys are field
    /// keys, not translation keys. For example, WorkOrderItemTaskSequence is the field key whose
    /// label key is Sequence. The sort puts the work order serial first with a minus sign, then
    /// item sequence and task sequence with plus signs. So all tasks of one work order stay
    /// together, ordered by item and then by task within the item.
    /// </summary>
    public WorkOrderItemTaskDataList(long translationId)
    {
        // The role lookup below reads this type, so the assignment must come first. Changing the
        // type changes which role set decides who may open the list, even though the rows are
        // tasks.
        DefaultListAType = AyaType.WorkOrder;

        //QUERY
        SQLFrom = @"from viewworkorder left join aworkorderstatus on (viewworkorder.laststatusid = aworkorderstatus.id) left join acustomer on (viewworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join aproject on (viewworkorder.projectid=aproject.id) left join acontract on (viewworkorder.contractid=acontract.id)left join aworkorderitem on viewworkorder.id=aworkorderitem.workorderid left join aworkorderitemstatus on (aworkorderitem.workorderitemstatusid = aworkorderitemstatus.id) left join aworkorderitempriority on (aworkorderitem.workorderitempriorityid = aworkorderitempriority.id) left join aworkorderitemtask on aworkorderitem.id=aworkorderitemtask.workorderitemid left join auser on (aworkorderitemtask.completedbyuserid=auser.id) ";

        // Roles come from the work order's role set rather than a task-specific one, so access to
        // this list follows access to work orders.
        var roleset = BizRoles.GetRoleSet(DefaultListAType);
        // The two role sets are combined with bitwise OR, so the allowed set is their union. A
        // user who holds a role in either the full-read set or the change set qualifies.
        AllowedRoles = roleset.ReadFullRecord | roleset.Change;

        /** DEFAULT COLUMNS */
        DefaultColumns = new List<string>(){
        "WorkOrderSerialNumber",
        "WorkOrderItemSequence",
        "WorkOrderItemSummary",
        "Customer",
        "WorkOrderServiceDate",
        "WorkOrderItemTaskTaskID",
        "WorkOrderItemTaskUser",
        "WorkOrderItemTaskWorkOrderItemTaskCompletionType",
        "WorkOrderItemTaskCompletedDate",        
        "WorkOrderItemTaskSequence",
        };

        /** DEFAULT SORT */
        DefaultSortBy = new Dictionary<string, string>(){
        {"WorkOrderSerialNumber","-"}
        ,{"WorkOrderItemSequence","+"}
        ,{"WorkOrderItemTaskSequence","+"}
        };

        //--------------------------------------------------------------------------------------
        /** ALL POSSIBLE FIELDS */
        FieldDefinitions = new List<DataListFieldDefinition>();


        //TASKS

        //TKey for task view is fixed
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTaskTaskID",
            FieldKey = "WorkOrderItemTaskTaskID",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.WorkOrderItemTask,
            SqlIdColumnName = "aworkorderitemtask.id",
            SqlValueColumnName = "aworkorderitemtask.task",
            IsRowId = true
        });

        // Shares the label key Sequence with the work order item sequence field further down. Only
        // the field keys differ, so the field key is what tells the two columns apart in default
        // columns, sorting and filtering. The value is the task's own order number within its
        // item, and the id column points back to the task row.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Sequence",
            FieldKey = "WorkOrderItemTaskSequence",
            AType = AyaType.WorkOrderItemTask,
            UiFieldDataType = (short)UiFieldDataType.Int,
            SqlIdColumnName = "aworkorderitemtask.id",
            SqlValueColumnName = "aworkorderitemtask.sequence"
        });

        // Has no id column and no object type, so the value is not a link: it is the raw status
        // column, shown through the enum named here. The enum name comes from the completion
        // type's full type name passed through TrimTypeName, so renaming or moving that enum
        // changes the string sent with the field.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType",
            FieldKey = "WorkOrderItemTaskWorkOrderItemTaskCompletionType",
            UiFieldDataType = (short)UiFieldDataType.Enum,
            EnumType = Util.StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()),
            SqlValueColumnName = "aworkorderitemtask.status"
        });

        // The id is the task's completedbyuserid, while the displayed name comes from the user
        // table joined on that same column. A task with no completing user, or one whose user id
        // matches no user row, shows an empty name. The User type on the field ties the id to user
        // records rather than to tasks.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTaskUser",
            FieldKey = "WorkOrderItemTaskUser",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.User,
            SqlIdColumnName = "aworkorderitemtask.completedbyuserid",
            SqlValueColumnName = "auser.name"
        });
        // The id column is the task id and the type is the task type, so the date is tied to the
        // task record rather than to the user who completed it. An incomplete task carries
        // whatever completeddate holds, which may be empty.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTaskCompletedDate",
            FieldKey = "WorkOrderItemTaskCompletedDate",
            AType = AyaType.WorkOrderItemTask,
            UiFieldDataType = (short)UiFieldDataType.Date,
            SqlIdColumnName = "aworkorderitemtask.id",
            SqlValueColumnName = "aworkorderitemtask.completeddate"
        });



        // Hidden meta column holding the task id. It is separate from the visible task text field,
        // which is the list's row id. DataListInternalCriteria refers to this exact field key, so
        // renaming it here without renaming it there silently breaks that filter. Its value and id
        // columns are both the task id taken from the left join, and that id is null on rows where
        // an item has no tasks.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "metawoitemtaskid",
            UiFieldDataType = (short)UiFieldDataType.Guid,
            SqlIdColumnName = "aworkorderitemtask.id",
            SqlValueColumnName = "aworkorderitemtask.id",
            IsMeta = true
        });


        //WORK ORDER ITEM
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemSummary",
            FieldKey = "WorkOrderItemSummary",
            AType = AyaType.WorkOrderItem,
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlIdColumnName = "aworkorderitem.id",
            SqlValueColumnName = "aworkorderitem.notes"
        });
        // Item order within its work order, labelled with the same Sequence key as the task
        // sequence above. It is the middle key of the default sort, so task rows of a work order
        // are grouped by this number.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Sequence",
            FieldKey = "WorkOrderItemSequence",
            AType = AyaType.WorkOrderItem,
            UiFieldDataType = (short)UiFieldDataType.Int,
            SqlIdColumnName = "aworkorderitem.id",
            SqlValueColumnName = "aworkorderitem.sequence"
        });

        // Plain text with no id column or type, so the technician notes are displayed and filtered
        // as text but link to nothing.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTechNotes",
            FieldKey = "WorkOrderItemTechNotes",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "aworkorderitem.technotes"
        });
        // Uses the tag data type on the item's tag column. It is independent of the work order
        // tags field below, which reads the view's tag column instead.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemTags",
            FieldKey = "WorkOrderItemTags",
            UiFieldDataType = (short)UiFieldDataType.Tag,
            SqlValueColumnName = "aworkorderitem.tags"
        });


        // The id is the item's status id and the name comes from the joined item status table. The
        // color column lets each row show that status's color. Items with no status, or an id
        // matching no status row, give an empty name and color through the left join.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemWorkOrderStatusID",
            FieldKey = "WorkOrderItemWorkOrderStatusID",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.WorkOrderItemStatus,
            SqlIdColumnName = "aworkorderitem.workorderitemstatusid",
            SqlColorColumnName = "aworkorderitemstatus.color",
            SqlValueColumnName = "aworkorderitemstatus.name"
        });


        // Built the same way as the item status: the id is stored on the item, while name and
        // color come from the left-joined priority table. The field is empty when the item has no
        // priority.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemPriorityID",
            FieldKey = "WorkOrderItemPriorityID",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.WorkOrderItemPriority,
            SqlIdColumnName = "aworkorderitem.workorderitempriorityid",
            SqlColorColumnName = "aworkorderitempriority.color",
            SqlValueColumnName = "aworkorderitempriority.name"
        });


        // Date of the item's request, read straight from the item with no link target.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemRequestDate",
            FieldKey = "WorkOrderItemRequestDate",
            UiFieldDataType = (short)UiFieldDataType.Date,
            SqlValueColumnName = "aworkorderitem.requestdate"
        });


        // Boolean flag read from the item, so it filters and displays as true or false.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemWarrantyService",
            FieldKey = "WorkOrderItemWarrantyService",
            UiFieldDataType = (short)UiFieldDataType.Bool,
            SqlValueColumnName = "aworkorderitem.warrantyservice"
        });


        // There are sixteen item custom slots, and each one reads the same customfields column.
        // Only the field key and translation key tell the slots apart, so picking each slot's
        // value out of that shared column happens elsewhere, keyed by the field key. Every slot is
        // neither filterable nor sortable. TKeySection WorkOrderItem places these labels in the
        // item section, apart from the work order custom slots below.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom1",
            FieldKey = "workorderitemcustom1",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom2",
            FieldKey = "workorderitemcustom2",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom3",
            FieldKey = "workorderitemcustom3",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom4",
            FieldKey = "workorderitemcustom4",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom5",
            FieldKey = "workorderitemcustom5",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom6",
            FieldKey = "workorderitemcustom6",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom7",
            FieldKey = "workorderitemcustom7",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom8",
            FieldKey = "workorderitemcustom8",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom9",
            FieldKey = "workorderitemcustom9",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom10",
            FieldKey = "workorderitemcustom10",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom11",
            FieldKey = "workorderitemcustom11",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom12",
            FieldKey = "workorderitemcustom12",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom13",
            FieldKey = "workorderitemcustom13",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom14",
            FieldKey = "workorderitemcustom14",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom15",
            FieldKey = "workorderitemcustom15",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });
        // Last item slot. The work order custom slots further down use the same one to sixteen
        // numbering but read the view's customfields column instead of the item's.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderItemCustom16",
            FieldKey = "workorderitemcustom16",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "aworkorderitem.customfields",
            TKeySection = "WorkOrderItem"
        });



        //WORKORDER FIELDS
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderSerialNumber",
            FieldKey = "WorkOrderSerialNumber",
            AType = AyaType.WorkOrder,
            UiFieldDataType = (short)UiFieldDataType.Int,
            SqlIdColumnName = "viewworkorder.id",
            SqlValueColumnName = "viewworkorder.serial"

        });
        // The field key matches an entry in the default columns, so this customer link shows up by
        // default. The id and name come from the customer left-joined on the view's customerid, so
        // work orders with no customer show blank.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "Customer",
            TKey = "Customer",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.Customer,
            SqlIdColumnName = "acustomer.id",
            SqlValueColumnName = "acustomer.name"
        });
        // Reached only through the customer: the head office is joined on the customer's
        // headofficeid. It is blank when there is no customer or the customer has no head office.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "HeadOffice",
            FieldKey = "workorderheadoffice",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.HeadOffice,
            SqlIdColumnName = "aheadoffice.id",
            SqlValueColumnName = "aheadoffice.name"
        });
        // The id is the view's laststatusid, and the name and color come from the work order
        // status table joined on it. This is the work order's own status, separate from the item
        // status field above.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderStatus",
            FieldKey = "WorkOrderStatus",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.WorkOrderStatus,
            SqlIdColumnName = "viewworkorder.laststatusid",
            SqlColorColumnName = "aworkorderstatus.color",
            SqlValueColumnName = "aworkorderstatus.name"
        });

        // Plain text from the view's notes column, with no link. The field key is lowercase,
        // unlike its translation key, so references to it must use the exact spelling here.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderSummary",
            FieldKey = "workordernotes",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.notes"
        });
        // Work order level tags from the view, separate from the item tags field. Both use the tag
        // data type but read different columns.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Tags",
            FieldKey = "workordertags",
            UiFieldDataType = (short)UiFieldDataType.Tag,
            SqlValueColumnName = "viewworkorder.tags"
        });
        // Links to the project joined on the view's projectid. The field is blank for work orders
        // with no project.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            FieldKey = "Project",
            TKey = "Project",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.Project,
            SqlIdColumnName = "aproject.id",
            SqlValueColumnName = "aproject.name"

        });
        // Links to the contract joined on the view's contractid. The field is blank when no
        // contract is set.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "Contract",
            FieldKey = "Contract",
            UiFieldDataType = (short)UiFieldDataType.Text,
            AType = AyaType.Contract,
            SqlIdColumnName = "acontract.id",
            SqlValueColumnName = "acontract.name"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderInternalReferenceNumber",
            FieldKey = "WorkOrderInternalReferenceNumber",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.internalreferencenumber"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustomerReferenceNumber",
            FieldKey = "WorkOrderCustomerReferenceNumber",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.customerreferencenumber"
        });

        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustomerContactName",
            FieldKey = "WorkOrderCustomerContactName",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.customercontactname"
        });

        // One of the default columns. It is a date read straight from the view, with no link
        // target.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderServiceDate",
            FieldKey = "WorkOrderServiceDate",
            UiFieldDataType = (short)UiFieldDataType.Date,
            SqlValueColumnName = "viewworkorder.servicedate"
        });



        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCloseByDate",
            FieldKey = "WorkOrderCloseByDate",
            UiFieldDataType = (short)UiFieldDataType.Date,
            SqlValueColumnName = "viewworkorder.completebydate"
        });

        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderInvoiceNumber",
            FieldKey = "WorkOrderInvoiceNumber",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.invoicenumber"
        });

        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderOnsite",
            FieldKey = "WorkOrderOnsite",
            UiFieldDataType = (short)UiFieldDataType.Bool,
            SqlValueColumnName = "viewworkorder.onsite"
        });


        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostalDeliveryAddress",
            FieldKey = "workorderpostaddress",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.postaddress"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostalCity",
            FieldKey = "workorderpostcity",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.postcity"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostalStateProv",
            FieldKey = "workorderpostregion",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.postregion"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostalCountry",
            FieldKey = "workorderpostcountry",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.postcountry"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostalPostal",
            FieldKey = "workorderpostcode",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.postcode"
        });

        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressDeliveryAddress",
            FieldKey = "workorderaddress",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.address"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressCity",
            FieldKey = "workordercity",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.city"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressStateProv",
            FieldKey = "workorderregion",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.region"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressCountry",
            FieldKey = "workordercountry",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.country"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressPostal",
            FieldKey = "workorderaddresspostal",
            UiFieldDataType = (short)UiFieldDataType.Text,
            SqlValueColumnName = "viewworkorder.addresspostal"
        });
        // Latitude and its companion longitude below are typed as Decimal, so they filter and sort
        // as numbers rather than text.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressLatitude",
            FieldKey = "workorderlatitude",
            UiFieldDataType = (short)UiFieldDataType.Decimal,
            SqlValueColumnName = "viewworkorder.latitude"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "AddressLongitude",
            FieldKey = "workorderlongitude",
            UiFieldDataType = (short)UiFieldDataType.Decimal,
            SqlValueColumnName = "viewworkorder.longitude"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCloseByDate",
            FieldKey = "WorkOrderCloseByDate",
            UiFieldDataType = (short)UiFieldDataType.Date,
            SqlValueColumnName = "viewworkorder.closebydate"
        });

        // The value column has no table prefix, so it must resolve to exactly one column among the
        // joined tables. A clash with a same-named column in another joined table would make the
        // SQL ambiguous. The TimeSpan type makes the value display as a duration.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderAge",
            FieldKey = "WorkOrderAge",
            UiFieldDataType = (short)UiFieldDataType.TimeSpan,
            SqlValueColumnName = "expwoage"
        });

        // Like the age field above, this is an unprefixed column name typed as TimeSpan. The same
        // rule holds: the name must stay unique across every table in the FROM clause.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "TimeToCompletion",
            FieldKey = "TimeToCompletion",
            UiFieldDataType = (short)UiFieldDataType.TimeSpan,
            SqlValueColumnName = "durationtocompleted"
        });

        // These are the sixteen work order custom slots. They mirror the item slots but read the
        // view's customfields column and use the WorkOrder label section. Like the item slots,
        // they can be neither filtered nor sorted.
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom1",
            FieldKey = "workordercustom1",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom2",
            FieldKey = "workordercustom2",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom3",
            FieldKey = "workordercustom3",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom4",
            FieldKey = "workordercustom4",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom5",
            FieldKey = "workordercustom5",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom6",
            FieldKey = "workordercustom6",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom7",
            FieldKey = "workordercustom7",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom8",
            FieldKey = "workordercustom8",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom9",
            FieldKey = "workordercustom9",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom10",
            FieldKey = "workordercustom10",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom11",
            FieldKey = "workordercustom11",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom12",
            FieldKey = "workordercustom12",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom13",
            FieldKey = "workordercustom13",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom14",
            FieldKey = "workordercustom14",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom15",
            FieldKey = "workordercustom15",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
        FieldDefinitions.Add(new DataListFieldDefinition
        {
            TKey = "WorkOrderCustom16",
            FieldKey = "workordercustom16",
            IsCustomField = true,
            IsFilterable = false,
            IsSortable = false,
            SqlValueColumnName = "viewworkorder.customfields",
            TKeySection = "WorkOrder"
        });
    }

    /// <summary>
    /// Returns the same single filter on every call, whatever the user id, roles or client criteria
    /// passed in. So the task-row restriction applies to every request for this list.
    /// </summary>
    public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
    {
        // A new list is built on each call, so callers can change the result without affecting
        // later calls.
        List<AyaNova.Models.DataListFilterOption> fc = new List<AyaNova.Models.DataListFilterOption>();

        // The filter targets the hidden meta task id column defined in the constructor. Because
        // that column is meta, the restriction applies without the column appearing among the
        // visible fields.
        AyaNova.Models.DataListFilterOption f = new AyaNova.Models.DataListFilterOption();
        f.Column = "metawoitemtaskid";
        // Pairs the != operator with the *NULL* token. Rows are kept only where the left-joined
        // task id differs from that token, which is meant to drop items that have no tasks and
        // work orders that have no items.
        f.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = "*NULL*", op = "!=" });
        fc.Add(f);
        // The list always holds exactly one option: the meta task id filter built above.
        return fc;
    }
}
}
