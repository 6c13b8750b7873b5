/*
 * Builds a data list of preventive maintenance travel entries, one row per travel record on a PM
 * item, with PM header, customer, item, rate and tax columns available beside the travel values.
 * The constructor sets the fixed FROM clause, the roles allowed to read the list, default columns
 * and sort, and field definitions that map each column key to SQL id, value and color columns.
 * DataListInternalCriteria adds a filter on the travel meta id, so rows that the left joins
 * produce without a travel record are dropped. FieldKey strings tie these parts together: default
 * columns, sort keys and the internal filter all refer to keys defined in the constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Util;
using Newtonsoft.Json.Linq;
using AyaNova.DataList;

namespace AyaNova.DataList
{
    /// <summary>
    /// The list combines the constructor's table definition with DataListInternalCriteria, which
    /// supplies a fixed filter on top of whatever filters the client sends.
    /// </summary>
    internal class PMItemTravelDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// All list setup happens here; the translationId argument plays no part in any of the
        /// values assigned below.
        /// </summary>
        public PMItemTravelDataList(long translationId)
        {
            // PM is the list's default type and also selects the role set used for AllowedRoles
            // below, so changing it changes who may open the list.
            DefaultListAType = AyaType.PM;

            // Every join is a left join, so joins multiply rows rather than removing them. A PM
            // with two items, where item one has three travel records and item two has none,
            // yields four rows: three carrying travel data and one with null travel columns. A PM
            // with no items still yields one row. The internal criteria later remove rows that
            // have no travel id. The joins to auser, atravelrate and ataxcode hang off
            // apmitemtravel, so they are null whenever the travel record is missing.
            SQLFrom = "from apm "
            + "left join acustomer on (apm.customerid = acustomer.id) "
            + "left join aheadoffice on (acustomer.headofficeid = aheadoffice.id) "
            + "left join aproject on (apm.projectid = aproject.id) "
            + "left join acontract on (apm.contractid = acontract.id)"
            + "left join apmitem on apm.id=apmitem.pmid "
            + "left join aworkorderitemstatus on (apmitem.workorderitemstatusid = aworkorderitemstatus.id) "
            + "left join aworkorderitempriority on (apmitem.workorderitempriorityid = aworkorderitempriority.id) "
            + "left join apmitemtravel on apmitem.id=apmitemtravel.pmitemid "
            + "left join auser on (apmitemtravel.userid=auser.id) "
            + "left join atravelrate on (apmitemtravel.travelrateid=atravelrate.id) "
            + "left join ataxcode on (apmitemtravel.taxcodesaleid=ataxcode.id) "
            ;


            // The role set comes from the PM type, not the travel type, so access follows the
            // parent PM's permissions.
            AyaNova.Biz.BizRoleSet workorderefault = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType);
            // The bitwise OR combines both role flag sets, so a user holding either the
            // full-record read roles or the change roles for PM is allowed.
            AllowedRoles = workorderefault.ReadFullRecord | workorderefault.Change;


            // Each string here matches a FieldKey defined below, not necessarily a TKey. For
            // example, the sequence column's TKey is "Sequence" while its FieldKey is
            // "WorkOrderItemSequence", and the latter is what appears here. A name with no
            // matching definition would not resolve to any column.
            DefaultColumns = new List<string>() {
                    "PMSerialNumber",
                     "Customer",
                     "PMNextServiceDate",
                     "PMNextWoGenerateDate",
                     "WorkOrderItemSequence",
                      "WorkOrderItemSummary",
                      "WorkOrderItemTravelUserID",
                      "WorkOrderItemTravelRateQuantity",
                      "WorkOrderItemTravelDistance",
                      "WorkOrderItemTravelServiceRateID",
                                    };

            // Keys are FieldKeys from the definitions below, with a direction marker per column.
            // The list is ordered by PM serial, then item sequence, then travel user, so the
            // travel entries of one item stay grouped together.
            DefaultSortBy = new Dictionary<string, string>
            {
                { "PMSerialNumber", "-" },{"WorkOrderItemSequence", "+" },{"WorkOrderItemTravelUserID", "+" }
            };

            //** FIELD DEFINITIONS


            FieldDefinitions = new List<DataListFieldDefinition>();

            // This is the only definition in the list flagged as the row id. Its id column is
            // apmitemtravel.id, so each row is identified by its travel record even though the
            // displayed value is the user name from the auser join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelUserID",
                FieldKey = "WorkOrderItemTravelUserID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.PMItemTravel,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "auser.name",
                IsRowId = true
            });

            // The value is read straight from the travel row as a decimal. It is null on rows
            // where the travel join found nothing, but those rows are removed by the internal
            // criteria.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelRateQuantity",
                FieldKey = "WorkOrderItemTravelRateQuantity",
                AType = AyaType.PMItemTravel,
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.travelratequantity",
            });

            // Distance is kept as a separate decimal from the rate quantity above. Both link back
            // to the same travel record through apmitemtravel.id.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelDistance",
                FieldKey = "WorkOrderItemTravelDistance",
                AType = AyaType.PMItemTravel,
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.distance",
            });


            // The id column is the rate foreign key, not the travel id, so the cell links to the
            // rate record; the value comes from the atravelrate join. The AType is TravelRate,
            // matching the travel rate table the join reads.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelServiceRateID",
                FieldKey = "WorkOrderItemTravelServiceRateID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.TravelRate,
                SqlIdColumnName = "apmitemtravel.travelrateid",
                SqlValueColumnName = "atravelrate.name",

            });


            // Start and stop are two separate DateTime columns. No duration is derived from them
            // here.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelStartDate",
                FieldKey = "WorkOrderItemTravelStartDate",
                AType = AyaType.PMItemTravel,
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.travelstartdate",
            });

            // This field pairs with the start date above. Both use the travel record id as the
            // link target.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelStopDate",
                FieldKey = "WorkOrderItemTravelStopDate",
                AType = AyaType.PMItemTravel,
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.travelstopdate",
            });


            // No AType or id column is set, so this cell carries only the text of traveldetails,
            // with no record reference attached.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelDetails",
                FieldKey = "WorkOrderItemTravelDetails",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apmitemtravel.traveldetails",
            });



            // The no-charge quantity is a third decimal on the travel row, kept apart from the
            // rate quantity and the distance.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelNoChargeQuantity",
                FieldKey = "WorkOrderItemTravelNoChargeQuantity",
                AType = AyaType.PMItemTravel,
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.nochargequantity",
            });

            // As with the travel rate field, the id column is the foreign key taxcodesaleid rather
            // than the travel id, and AType is TaxCode. A cell therefore refers to the tax code
            // record, and its name comes from the ataxcode join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTravelTaxRateSaleID",
                FieldKey = "WorkOrderItemTravelTaxRateSaleID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.TaxCode,
                SqlIdColumnName = "apmitemtravel.taxcodesaleid",
                SqlValueColumnName = "ataxcode.name"
            });




            //__ META VALUES
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metapmitemtravelid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "apmitemtravel.id",
                SqlValueColumnName = "apmitemtravel.id",
                IsMeta = true
            });



            // The label key speaks of a summary, but the value comes from apmitem.notes. The AType
            // WorkOrderItem with apmitem.id as the id column points at the PM item row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemSummary",
                FieldKey = "WorkOrderItemSummary",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.notes"
            });

            // TKey and FieldKey differ here. Default columns and sort use "WorkOrderItemSequence",
            // so renaming the FieldKey would break both.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Sequence",
                FieldKey = "WorkOrderItemSequence",
                AType = AyaType.WorkOrderItem,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.sequence",
            });

            // This is plain text from the PM item with no id or AType, like the details field on
            // the travel row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTechNotes",
                FieldKey = "WorkOrderItemTechNotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apmitem.technotes"
            });


            // The Tags data type is used for the item's tag column. The PM header has its own tag
            // field further down, under the key workordertags.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemTags",
                FieldKey = "WorkOrderItemTags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apmitem.tags"
            });

            // SqlColorColumnName adds the status color from aworkorderitemstatus alongside its
            // name. The id is the item's status foreign key, so it refers to the status record,
            // not the item.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWorkOrderStatusID",
                FieldKey = "WorkOrderItemWorkOrderStatusID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemStatus,
                SqlIdColumnName = "apmitem.workorderitemstatusid",
                SqlColorColumnName = "aworkorderitemstatus.color",
                SqlValueColumnName = "aworkorderitemstatus.name"
            });

            // This follows the same pattern as status: the name and color come from the priority
            // join, and the id is the item's priority foreign key.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemPriorityID",
                FieldKey = "WorkOrderItemPriorityID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.WorkOrderItemPriority,
                SqlIdColumnName = "apmitem.workorderitempriorityid",
                SqlColorColumnName = "aworkorderitempriority.color",
                SqlValueColumnName = "aworkorderitempriority.name"
            });




            // The item's request date is a plain DateTime value with no record link.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemRequestDate",
                FieldKey = "WorkOrderItemRequestDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "apmitem.requestdate",
            });

            // The Bool data type is used for the item's warranty flag.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderItemWarrantyService",
                FieldKey = "WorkOrderItemWarrantyService",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "apmitem.warrantyservice",
            });



            //__ CUSTOM WORKITEM__

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom1", FieldKey = "workorderitemcustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            // Like the line above and the ones after it, this reads the single JSON-bearing column
            // apmitem.customfields. Only the FieldKey, workorderitemcustomN, distinguishes which
            // of the sixteen item custom slots is meant. All sixteen are neither filterable nor
            // sortable, and all carry TKeySection "WorkOrderItem".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom2", FieldKey = "workorderitemcustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom3", FieldKey = "workorderitemcustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom4", FieldKey = "workorderitemcustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom5", FieldKey = "workorderitemcustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom6", FieldKey = "workorderitemcustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom7", FieldKey = "workorderitemcustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom8", FieldKey = "workorderitemcustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom9", FieldKey = "workorderitemcustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom10", FieldKey = "workorderitemcustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom11", FieldKey = "workorderitemcustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom12", FieldKey = "workorderitemcustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom13", FieldKey = "workorderitemcustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom14", FieldKey = "workorderitemcustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom15", FieldKey = "workorderitemcustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderItemCustom16", FieldKey = "workorderitemcustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apmitem.customfields", TKeySection = "WorkOrderItem" });


            //__ META VALUES
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "metapmitemid",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "apmitem.id",
                SqlValueColumnName = "apmitem.id",
                IsMeta = true
            });


            // The PM serial is the first default column and the first sort key. Its id column
            // apm.id links the cell to the PM record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMSerialNumber",
                FieldKey = "PMSerialNumber",
                AType = AyaType.PM,
                UiFieldDataType = UiFieldDataType.Integer,
                SqlIdColumnName = "apm.id",
                SqlValueColumnName = "apm.serial",
            });





            // This and the date fields below are plain apm header values with no record link.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMStopGeneratingDate",
                FieldKey = "PMStopGeneratingDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "apm.stopgeneratingdate",
            });



            // The FieldKey pmactive differs from the generic TKey Active. Any reference to this
            // column must use pmactive.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "pmactive",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "apm.active",
            });

            // The next service date from the PM header is one of the default columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMNextServiceDate",
                FieldKey = "PMNextServiceDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "apm.nextservicedate",
            });
            // The value comes from apm.generatedate under the key PMNextWoGenerateDate, which is
            // also a default column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PMNextWoGenerateDate",
                FieldKey = "PMNextWoGenerateDate",
                UiFieldDataType = UiFieldDataType.DateTime,
                SqlValueColumnName = "apm.generatedate",
            });


            // The customer is reached through apm.customerid. Because the join is a left join, a
            // PM without a customer still produces rows with a null customer.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name",
            });


            // The head office is joined through the customer, not the PM. It is null when either
            // the PM has no customer or the customer has no head office.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "HeadOffice",
                FieldKey = "workorderheadoffice",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.HeadOffice,
                SqlIdColumnName = "aheadoffice.id",
                SqlValueColumnName = "aheadoffice.name"
            });

            // The label reuses the work order summary key, but the value is the PM's own notes,
            // stored under the FieldKey workordernotes.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderSummary",
                FieldKey = "workordernotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.notes",
            });


            // These are the PM header tags. The FieldKey workordertags keeps them apart from the
            // item tags above, which use WorkOrderItemTags.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "workordertags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "apm.tags",
            });

            // The project is joined on apm.projectid. It stays null when the PM has no project,
            // without removing the row.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "Project",
                TKey = "Project",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Project,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name"
            });




            // The contract is joined on apm.contractid. Its id and name come from acontract, so
            // the value is null when no contract is set.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Contract",
                FieldKey = "Contract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name",
            });



            // This block and those below are PM header text and value columns. They reuse work
            // order label keys and read their values from apm.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderInternalReferenceNumber",
                FieldKey = "WorkOrderInternalReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.internalreferencenumber"
            });
            // The customer reference number comes from apm and has no record link.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerReferenceNumber",
                FieldKey = "WorkOrderCustomerReferenceNumber",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customerreferencenumber"
            });


            // The contact name is stored as text on the PM itself, not taken from a customer
            // contact join.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderCustomerContactName",
                FieldKey = "WorkOrderCustomerContactName",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.customercontactname"
            });

            // The onsite flag is a Bool read straight from apm.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "WorkOrderOnsite",
                FieldKey = "WorkOrderOnsite",
                UiFieldDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "apm.onsite",
            });


            // The postal address group, keyed workorderpost*, reads the apm post* columns. The
            // delivery address group further down uses unprefixed apm columns.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalDeliveryAddress",
                FieldKey = "workorderpostaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postaddress",
            });

            // The postal city is read from apm.postcity.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCity",
                FieldKey = "workorderpostcity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcity",
            });

            // The TKey mentions state or province, while the column is apm.postregion.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalStateProv",
                FieldKey = "workorderpostregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postregion"
            });

            // The postal country is read from apm.postcountry.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalCountry",
                FieldKey = "workorderpostcountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcountry"
            });

            // The FieldKey workorderpostcode maps to apm.postcode.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostalPostal",
                FieldKey = "workorderpostcode",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.postcode",
            });


            // The delivery address group starts here and reads apm.address, city, region, country
            // and addresspostal.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressDeliveryAddress",
                FieldKey = "workorderaddress",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.address",
            });

            // The city is read from apm.city.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCity",
                FieldKey = "workordercity",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.city",
            });

            // The region is read from apm.region under a state and province label.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressStateProv",
                FieldKey = "workorderregion",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.region"
            });

            // The country is read from apm.country.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressCountry",
                FieldKey = "workordercountry",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.country"
            });

            // The FieldKey workorderaddresspostal maps to apm.addresspostal. Keep it distinct from
            // workorderpostcode above.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressPostal",
                FieldKey = "workorderaddresspostal",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "apm.addresspostal",
            });

            // Latitude and longitude are exposed as Decimal values from the PM header.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLatitude",
                FieldKey = "workorderlatitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "apm.latitude",
            });

            // Longitude is paired with the latitude above.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AddressLongitude",
                FieldKey = "workorderlongitude",
                UiFieldDataType = UiFieldDataType.Decimal,
                SqlValueColumnName = "apm.longitude",
            });


            //__ CUSTOM__

            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "WorkOrderCustom1", FieldKey = "workordercustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "apm.customfields" });
            // Like the line above and the ones after it, this reads the PM header's
            // apm.customfields column. The workordercustomN FieldKey picks the slot, and none of
            // the sixteen can be filtered or sorted. Unlike the item custom fields, these set no
            // TKeySection.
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
        }

        /// <summary>
        /// These are the additional internal custom criteria to apply
        /// </summary>
        /// <returns></returns>
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // A new list is built on each call, so callers receive an independent criteria list
            // every time.
            List<AyaNova.Models.DataListFilterOption> crit = new List<AyaNova.Models.DataListFilterOption>();
            // The Column value must match the FieldKey of the meta definition that maps
            // apmitemtravel.id. Renaming that FieldKey without updating this string would detach
            // the filter.
            var r = new AyaNova.Models.DataListFilterOption() { Column = "metapmitemtravelid" };
            // The "!=" operator with the "*NULL*" value asks for rows whose travel id is not null.
            // This removes the rows that the left joins produce for PMs or items without any
            // travel record. In the two-item example from the FROM clause, the four joined rows
            // shrink to the three travel rows.
            r.Items.Add(new AyaNova.Models.DataListColumnFilter()
            {
                value = "*NULL*",
                op = "!="
            });
            // This is the only criterion added, so the list carries exactly one internal filter.
            crit.Add(r);
            // The returned criteria are the same for every user and role combination passed in.
            return crit;
        }

    }
}
