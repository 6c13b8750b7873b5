/*
 * Defines the list of customer service requests. It joins each request to its customer, the
 * customer's head office, the requesting user, the unit and, through the work order item, the work
 * order. DataListInternalCriteria parses ID,PARENTATYPE and, for a Customer or HeadOffice parent
 * with a nonzero id, returns one filter on the matching hidden meta field; any other input gives
 * an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.DataList
{
    //CustomerServiceRequest
    //from customerid
    internal class CustomerServiceRequestDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public CustomerServiceRequestDataList(long translationId)
        {
            DefaultListAType = AyaType.CustomerServiceRequest;
            // Every join is a LEFT JOIN, so a request with no unit, user or work order item still
            // appears with nulls. The work order is reached in two steps, from the request to work
            // order item wi and then to work order w. The head office is reached only through the
            // customer join.
            SQLFrom = @"from acustomerservicerequest left join acustomer on (acustomerservicerequest.customerid=acustomer.id) left join aheadoffice on (acustomer.headofficeid=aheadoffice.id) left join auser on (acustomerservicerequest.requestedbyuserid=auser.id) left join aunit on (acustomerservicerequest.unitid = aunit.id) left join aworkorderitem as wi on (acustomerservicerequest.workorderitemid=wi.id) left join aworkorder as w on (wi.workorderid=w.id)";
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;
            // All seven entries are FieldKeys defined below. Created reads the daterequested
            // column.
            DefaultColumns = new List<string> { "Created", "Customer", "CustomerServiceRequestTitle", "CustomerServiceRequestPriority", "CustomerServiceRequestStatus", "CustomerServiceRequestItemUnitID", "WorkOrder" };
            DefaultSortBy = new Dictionary<string, string> { { "Created", "-" } };
            FieldDefinitions = new List<DataListFieldDefinition>();
            // The row id field: acustomerservicerequest.id identifies the row and the request name
            // is shown as the title.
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
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerServiceRequestDetails",
                FieldKey = "CustomerServiceRequestDetails",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomerservicerequest.notes"
            });
            // The key Created reads daterequested; the default sort uses this key with "-".
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Created",
                FieldKey = "Created",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "acustomerservicerequest.daterequested"
            });
            // Customer name only, with no id column or AType, so unlike the title field it carries
            // no id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Customer",
                TKey= "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.name"
            });
            // The unit appears by its serial, and is null when the request has no unit.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "CustomerServiceRequestItemUnitID",
                TKey= "CustomerServiceRequestItemUnitID",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aunit.serial"
            });
            // Work order serial reached via the wi and w aliases. It is null unless the request
            // has a work order item.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "WorkOrder",
                TKey= "WorkOrder",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "w.serial"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "CustomerServiceRequestRequestedBy",
                TKey= "CustomerServiceRequestRequestedBy",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "auser.name"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerServiceRequestCustomerReferenceNumber",
                FieldKey = "CustomerServiceRequestCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomerservicerequest.customerreferencenumber"
            });

            // The enum name is the trimmed type name of CustomerServiceRequestStatus, and the
            // priority field below does the same with CustomerServiceRequestPriority.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerServiceRequestStatus",
                FieldKey = "CustomerServiceRequestStatus",
                UiFieldDataType = UiFieldDataType.Enum,
                EnumType = StringUtil.TrimTypeName(typeof(CustomerServiceRequestStatus).ToString()),
                SqlValueColumnName = "acustomerservicerequest.status"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerServiceRequestPriority",
                FieldKey = "CustomerServiceRequestPriority",
                UiFieldDataType = UiFieldDataType.Enum,
                EnumType = StringUtil.TrimTypeName(typeof(CustomerServiceRequestPriority).ToString()),
                SqlValueColumnName = "acustomerservicerequest.priority"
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
            // Hidden head office id, reached only through the customer. A null id does not satisfy
            // an "=" comparison in SQL, so requests whose customer has no head office never match
            // a head office filter.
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
            // Same split and trim as the customer list: fewer than two parts means no filter.
            if (parts.Length > 1)
            {
                // A non-numeric type part returns the empty list instead of throwing.
                if (!int.TryParse(parts[1], out int atype))
                    return filterOptionsHolder;

                var PARENTATYPE = (AyaType)atype;
                // Validates the parent type before the id is parsed. Only Customer and HeadOffice
                // go on; any other cast value returns the empty list.
                switch (PARENTATYPE)
                {
                    case AyaType.Customer:
                    case AyaType.HeadOffice:
                        break;
                    default:
                        return filterOptionsHolder;
                }

                // The id must parse as a long and be nonzero, so "x,N" or "0,N" returns no filter.
                if (!long.TryParse(parts[0], out long PARENTID))
                    return filterOptionsHolder;
                if (PARENTID == 0) return filterOptionsHolder;

                // Picks the meta field by parent type: Customer filters metacustomer
                // (acustomer.id) and HeadOffice filters metaheadoffice (aheadoffice.id).
                switch (PARENTATYPE)
                {
                    case AyaType.Customer:
                        var thisFilter = new DataListFilterOption { Column = "metacustomer" };
                        // Sends the trimmed text of parts[0] with "=", not the parsed number.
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
            // Holds at most one filter.
            return filterOptionsHolder;
        }
    }//eoc
}//eons
