/*
 * Defines the list of work orders with their customer, filterable by a parent customer or head
 * office. The SQL joins each work order to its customer and that customer's head office.
 * DataListInternalCriteria turns an ID,PARENTATYPE string into one filter on the hidden
 * metacustomer or metaheadoffice field, with the same checks as the service request list.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.DataList
{
    //WorkOrder
    //from customerid
    internal class CustomerWorkOrderDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public CustomerWorkOrderDataList(long translationId)
        {
            // The list type is CustomerServiceRequest, so the role set read below is the service
            // request one.
            DefaultListAType = AyaType.CustomerServiceRequest;
            // The LEFT JOINs keep work orders with no customer or no head office. The meta fields
            // below read acustomer.id and aheadoffice.id from these joins.
            SQLFrom = @"from aworkorder left join acustomer on (aworkorder.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) ";
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;
            DefaultColumns = new List<string> { "WorkOrderSerialNumber", "WorkOrderServiceDate", "Customer", "WorkOrderCustomerReferenceNumber", "WorkOrderInvoiceNumber", "WorkOrderCustomerContactName" };
            // Sorts with "-" on the serial field key, the same field that serves as the row id.
            DefaultSortBy = new Dictionary<string, string> { { "WorkOrderSerialNumber", "-" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // The row id field: aworkorder.id is the id and the serial is the shown value, typed
            // Object like the customer list's last work order field.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderSerialNumber",
                FieldKey = "WorkOrderSerialNumber",
                AType = AyaType.WorkOrder,
                UiFieldDataType = UiFieldDataType.Object,
                SqlIdColumnName = "aworkorder.id",
                SqlValueColumnName = "aworkorder.serial",
                IsRowId = true
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Customer",
                TKey= "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.name"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aworkorder.customerreferencenumber"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aworkorder.customercontactname"
            });
            // Read straight from the work order row as a plain date with no link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderServiceDate",
                FieldKey = "WorkOrderServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aworkorder.servicedate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "WorkOrderInvoiceNumber",
                FieldKey = "WorkOrderInvoiceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aworkorder.invoicenumber"
            });

            //meta for internal criteria/parent
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metacustomer",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.id",
                IsMeta = true
            });
            // Head office id reached via the customer's headofficeid, so it is null for a work
            // order whose customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metaheadoffice",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.id",
                IsMeta = true
            });
        }
        //
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            var filterOptionsHolder = new List<DataListFilterOption> { };

            //empty list if parent not set

            //expecting ClientCriteria in the format:  ID,PARENTATYPE
            var parts = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // Returns the empty list for fewer than two parts, a non-numeric type, an unsupported
            // parent type, a non-numeric id or an id of 0.
            if (parts.Length > 1)
            {
                if (!int.TryParse(parts[1], out int atype))
                    return filterOptionsHolder;

                var PARENTATYPE = (AyaType)atype;
                // Only Customer and HeadOffice continue, and this check comes before the id is
                // parsed.
                switch (PARENTATYPE)
                {
                    case AyaType.Customer:
                    case AyaType.HeadOffice:
                        break;
                    default:
                        return filterOptionsHolder;
                }

                if (!long.TryParse(parts[0], out long PARENTID))
                    return filterOptionsHolder;
                if (PARENTID == 0) return filterOptionsHolder;

                // Chooses metacustomer or metaheadoffice by parent type and adds one "=" filter
                // carrying the trimmed id text.
                switch (PARENTATYPE)
                {
                    case AyaType.Customer:
                        var thisFilter = new DataListFilterOption { Column = "metacustomer" };
                        thisFilter.Items.Add(new DataListColumnFilter { value = parts[0], op = "=" });
                        filterOptionsHolder.Add(thisFilter);
                        break;
                    case AyaType.HeadOffice:
                        var thisFilterHO = new DataListFilterOption { Column = "metaheadoffice" };
                        thisFilterHO.Items.Add(new DataListColumnFilter { value = parts[0], op = "=" });
                        filterOptionsHolder.Add(thisFilterHO);
                        break;
                }
            }
            // Either empty or holding exactly one filter.
            return filterOptionsHolder;
        }
    }//eoc
}//eons
