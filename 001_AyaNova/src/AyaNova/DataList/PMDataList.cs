/*
 * Defines the preventive maintenance list for the shared data list engine. The constructor fills
 * the base class with the SQL from clause, the allowed roles, the default columns and sort, and
 * one field definition per selectable column. Each definition maps a FieldKey to SQL id and value
 * columns. DataListInternalCriteria turns an owner reference sent by the client into extra
 * filters. Those filters name the two meta fields defined last in the constructor, so the two
 * parts must agree on the meta FieldKeys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// Besides extending DataListProcessingBase with field definitions, the class implements
    /// IDataListInternalCriteria, so it also supplies server-built filters through
    /// DataListInternalCriteria below.
    /// </summary>
    internal class PMDataList : DataListProcessingBase, IDataListInternalCriteria

    {
        /// <summary>
        /// Every setting here is assigned to a base-class member. The order of the
        /// FieldDefinitions.Add calls sets the order of the definitions in the list.
        /// </summary>
        public PMDataList(long translationId)
        {
            // This is the list's own type, and the role lookup just below reads it.
            DefaultListAType = AyaType.PM;
            // Every join is a left join, so a PM with no customer, project or contract still
            // yields a row, with nulls in the columns from the missing table. The head office is
            // reached through the customer's headofficeid, so its join has to come after the
            // customer join that brings acustomer into scope.
            SQLFrom =
@"from apm left join acustomer on (apm.customerid = acustomer.id)
left join aheadoffice on (acustomer.headofficeid = aheadoffice.id)
left join aproject on (apm.projectid = aproject.id)
left join acontract on (apm.contractid = acontract.id)";

            // The role set is looked up for the PM type, not for the joined customer, project or
            // contract types.
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            // Or-ing the two flag masks gives one mask that covers every role in either the
            // full-read set or the change set.
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;//anyone with something other than no rights can do this

            // Each entry is a FieldKey defined below, not a TKey. The active flag appears as
            // pmactive, its FieldKey, while its TKey is Active, so a default column whose name
            // matches no FieldKey would not resolve to a definition.
            DefaultColumns = new List<string>() { "PMSerialNumber", "Customer", "PMNextServiceDate", "PMNextWoGenerateDate", "pmactive", "PMStopGeneratingDate"};
            // Sorts on PMSerialNumber with the "-" marker, where the other lists in this folder
            // pass "+".
            DefaultSortBy = new Dictionary<string, string>() { { "PMSerialNumber", "-" } };

            // A fresh list is created on each construction, and every definition below is appended
            // to it.
            FieldDefinitions = new List<DataListFieldDefinition>();

            // The serial number is the row id. Its id column is apm.id while the shown value is
            // apm.serial, and AType ties that id to PM records.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMSerialNumber",
                FieldKey = "PMSerialNumber",
                AType = AyaType.PM,
                UiFieldDataType = UiFieldDataType.AutoString,
                SqlIdColumnName = "apm.id",
                SqlValueColumnName = "apm.serial",
                IsRowId = true
            }
            );

            // This field has no id column and no AType, so it is a plain date value with no link
            // to a record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMStopGeneratingDate",
                FieldKey = "PMStopGeneratingDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.stopgeneratingdate"
            }
            );
           
            // The FieldKey pmactive differs from the TKey Active. DefaultColumns and client column
            // requests have to use pmactive.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "pmactive",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apm.active"
            }
            );
            // The value is read straight from apm.nextservicedate.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMNextServiceDate",
                FieldKey = "PMNextServiceDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.nextservicedate"
            }
            );

            // The next work order generation date is read from the generatedate column, whose name
            // differs from the FieldKey.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMNextWoGenerateDate",
                FieldKey = "PMNextWoGenerateDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "apm.generatedate"
            }
            );
            
            // The value is the customer's name and the id is the customer's id, with AType
            // Customer tying it to customer records. Both are null when the left join finds no
            // customer.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            }
            );

            // The head office is reached only through the customer join, so this field is empty
            // when the PM has no customer or the customer has no headofficeid.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            }
            );


            // Shows apm.notes under the WorkOrderSummary translation key.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.notes"
            }
            );

            // The Tags data type is set here, rather than Text, for the apm.tags column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apm.tags"
            }
           );

            // Like the customer field, this uses the joined table's id and name, and both are null
            // when the PM has no project.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            }
            );

            // Both columns are null when apm.contractid matches no contract row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            }
            );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.internalreferencenumber"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customerreferencenumber"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customercontactname"
            }
           );

            // The onsite flag is a Boolean read directly from apm.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "apm.onsite"
            }
           );

            // The post* columns below hold the postal address and the plain address columns after
            // them hold the delivery address. Both sets are read from apm itself, not from the
            // joined customer.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postaddress"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcity"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postregion"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcountry"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcode"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.address"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.city"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.region"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.country"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.addresspostal"
            }
           );

            // Latitude and longitude are typed as Number, unlike the text address fields above.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "apm.latitude"
            }
           );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "apm.longitude"
            }
           );

            // All sixteen custom fields read the same apm.customfields column and differ only in
            // FieldKey and TKey. None is filterable or sortable.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom2", FieldKey = "workordercustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom3", FieldKey = "workordercustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom4", FieldKey = "workordercustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom5", FieldKey = "workordercustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom6", FieldKey = "workordercustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom7", FieldKey = "workordercustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom8", FieldKey = "workordercustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom9", FieldKey = "workordercustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom10", FieldKey = "workordercustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom11", FieldKey = "workordercustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom12", FieldKey = "workordercustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom13", FieldKey = "workordercustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom14", FieldKey = "workordercustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom15", FieldKey = "workordercustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom16", FieldKey = "workordercustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });

			// Meta property fields
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				FieldKey = "metacustomer",
				UiFieldDataType = UiFieldDataType.IdNumber,
				SqlIdColumnName = "acustomer.id",
				SqlValueColumnName = "acustomer.id",
				IsMeta = true
			}
			);

			// Like metacustomer before it, this field has no TKey, is marked IsMeta, and uses the
			// id column as its value too. DataListInternalCriteria filters on both meta fields by
			// FieldKey, so renaming metaproject or metacustomer here breaks those filters.
			FieldDefinitions.Add(new DataListFieldDefinition()
			{
				FieldKey = "metaproject",
				UiFieldDataType = UiFieldDataType.IdNumber,
				SqlIdColumnName = "aproject.id",
				SqlValueColumnName = "aproject.id",
				IsMeta = true
			}
			);

		}//cnstr

		#region Internal data list criteria
		/// <summary>
		/// Reads clientCriteria as "id,type". For example, "42,T", where T is the integer value of
		/// AyaType.Customer, returns one equality filter on metacustomer with the value "42". Any
		/// failure returns an empty list and adds no filter: null or one-part input, a non-integer
		/// type, a type other than Customer or Project, a non-numeric id, or an id of 0. Parts
		/// after the second are ignored. The user id and roles are not read in this body.
		/// </summary>
		public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // The same list is returned empty on every rejection path and holds at most one filter
            // on success.
            var Result = new List<DataListFilterOption>();
            //If custom criteria then it is an owner in which case it's aType and Id
            var customsplit = (from z in (clientCriteria != null ? clientCriteria : "").Split(',') select z.Trim()).ToArray();
            // Null becomes an empty string, which splits into a single element, so it skips this
            // block and returns the empty list. Each part is trimmed, so " 42 , T" parses the same
            // as "42,T".
            if (customsplit.Length > 1)
            {
                var ownerType = 0;
                // The type comes second and has to parse as an int, or the method stops here.
                if (!int.TryParse(customsplit[1], out ownerType))
                {
                    return Result;
                }
                // The cast accepts any integer, even one with no AyaType member, so the switch
                // below is what limits the owner types.
                AyaType aType = (AyaType)ownerType;
                //OWNERS AVAILABLE FILTERS FOR PM:

                //CUSTOMER
                //PROJECT
                switch (aType)
                {
                    case AyaType.Customer:
                    case AyaType.Project:
                        break;
                    // Any owner type other than Customer or Project gets no filter.
                    default:
                        return Result;
                }

                long ownerId = 0;
                // The id comes first and has to parse as a long.
                if (!long.TryParse(customsplit[0], out ownerId))
                {
                    return Result;
                }

                // An id of zero is turned away, giving no filter.
                if (ownerId == 0)
                {
                    return Result;
                }
                switch (aType)
                {
                    case AyaType.Customer:
                        {
                            // Column must equal the FieldKey of the metacustomer definition. The
                            // value is the trimmed id string, not the parsed long.
                            var f = new DataListFilterOption() { Column = "metacustomer" };
                            f.Items.Add(new DataListColumnFilter()
                            {
                                value = customsplit[0],
                                op = "="
                            });
                            Result.Add(f);
                            break;
                        }
                    case AyaType.Project:
                        {
                            // This case mirrors the customer case, keyed to the metaproject
                            // definition.
                            var f = new DataListFilterOption() { Column = "metaproject" };
                            f.Items.Add(new DataListColumnFilter()
                            {
                                value = customsplit[0],
                                op = "="
                            });
                            Result.Add(f);
                            break;
                        }
                }//switch

            }//if custom criteria

            // The result holds one filter when both parts passed every check, and is empty
            // otherwise.
            return Result;
        }//func
        #endregion

    }//eoc

}//eons
