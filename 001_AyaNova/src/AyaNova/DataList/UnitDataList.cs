/*
 * Describes the customer unit grid as data for the shared list code. The constructor sets the base
 * object type, the FROM clause, the roles allowed to open the list, the default columns and sort,
 * and one field definition per column that maps a key to SQL id and value expressions.
 * DataListInternalCriteria turns a client string of the form "id,type" into a filter on the hidden
 * metacustomer column, but only when the type is Customer. FieldKey strings tie these parts
 * together: DefaultColumns, DefaultSortBy and the criteria filter all name columns by FieldKey.
 * Every SQL expression in a definition must use an alias that SQLFrom declares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
namespace AyaNova.DataList
{

    /// <summary>
    /// Grid definition for customer equipment units. It joins the unit to its customer, parent
    /// unit, model, vendor, replacing unit and contract, plus its most recent work order. It also
    /// implements internal criteria so a caller can narrow the list to one customer.
    /// </summary>
    internal class UnitDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// The constructor only assigns properties and runs no query. Definitions are added in the
        /// order listed. Each SqlIdColumnName or SqlValueColumnName uses a lower-case alias such as
        /// amainunit or lwo. These match the upper-case aliases in SQLFrom because unquoted SQL
        /// identifiers are not case-sensitive.
        /// </summary>
        public UnitDataList(long translationId)
        {
            // This must be set first, because the access block below looks up the role set from
            // DefaultListAType.
            DefaultListAType = AyaType.Unit;
            // Every join is LEFT so a unit with no customer, model, vendor, contract or work order
            // still appears, with nulls in those columns. AUNIT is joined three times, so the
            // aliases AMAINUNIT, APARENTUNIT and AREPLACEDBYUNIT keep the references apart. The
            // LATERAL subquery runs once per unit, orders that unit's work orders by SERVICEDATE
            // descending and keeps only the first, so each unit yields at most one row. ON TRUE
            // keeps units that have no work order at all.
            SQLFrom = @"FROM AUNIT AS AMAINUNIT
LEFT JOIN ACUSTOMER ON (AMAINUNIT.CUSTOMERID = ACUSTOMER.ID)
LEFT JOIN AUNIT AS APARENTUNIT ON (AMAINUNIT.PARENTUNITID = APARENTUNIT.ID)
LEFT JOIN AUNITMODEL ON (AMAINUNIT.UNITMODELID = AUNITMODEL.ID)
LEFT JOIN AVENDOR ON (AMAINUNIT.PURCHASEDFROMVENDORID = AVENDOR.ID)
LEFT JOIN AUNIT AS AREPLACEDBYUNIT ON (AMAINUNIT.REPLACEDBYUNITID = AREPLACEDBYUNIT.ID)
LEFT JOIN ACONTRACT ON (AMAINUNIT.CONTRACTID = ACONTRACT.ID)
LEFT JOIN LATERAL
	(SELECT serial AS LASTWORKORDERSERIAL,
			SERVICEDATE AS LASTWORKORDERSERVICEDATE,
			AWORKORDERITEMUNIT.ID AS LASTWORKORDERITEMUNITID
		FROM AWORKORDER
		LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
		LEFT JOIN AWORKORDERITEMUNIT ON AWORKORDERITEM.ID = AWORKORDERITEMUNIT.WORKORDERITEMID
		WHERE AWORKORDERITEMUNIT.UNITID = AMAINUNIT.ID
			AND AWORKORDER.SERVICEDATE IS NOT NULL
		ORDER BY AWORKORDER.SERVICEDATE DESC 
		LIMIT 1) AS LWO ON TRUE";

            //ACCESS
            //Are you you allowed to read the base object type to use this list at all?
            BizRoleSet objectPerms = BizRoles.GetRoleSet(DefaultListAType);
            // Access to the list is granted to any role that can either read the full unit record
            // or change units.
            AllowedRoles = objectPerms.ReadFullRecord | objectPerms.Change;

            //KEEPING IN MIND THE ALLOWED TO SEE RULES FOR CUSTOMIZATION OF FIELDS
            //Set the default visible columns
            DefaultColumns = new List<string>{
                "UnitSerial",
                "UnitModel",
                "Customer",
                "Active"
            };
            // "+" sorts ascending, so the list opens in serial order.
            DefaultSortBy = new Dictionary<string, string> { { "UnitSerial", "+" } };
            // A new list is built on every construction, so the definitions below are the complete
            // column set for this grid. Every key named in DefaultColumns or DefaultSortBy needs a
            // matching FieldKey somewhere in this list.
            FieldDefinitions = new List<DataListFieldDefinition>();

            //last workorder (for Get Unit grid)
            FieldDefinitions.Add(new DataListFieldDefinition { AType = AyaType.WorkOrderItemUnit, FieldKey = "LastServiceWorkOrder", TKey = "LastServiceWorkOrder", UiFieldDataType = UiFieldDataType.Integer, SqlIdColumnName = "lwo.lastworkorderitemunitid", SqlValueColumnName = "lwo.lastworkorderserial" });
            // This is the service date of the same LATERAL row used by LastServiceWorkOrder above,
            // so the two columns always describe one work order.
            FieldDefinitions.Add(new DataListFieldDefinition { TKey = "LastServiceWorkOrderServiceDate", FieldKey = "LastServiceWorkOrderServiceDate", UiFieldDataType = UiFieldDataType.Date, SqlValueColumnName = "lwo.lastworkorderservicedate" });

            //REQUIRED INC THIS ALWAYS
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitSerial",
                FieldKey = "UnitSerial",
                AType = AyaType.Unit,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "amainunit.id",
                SqlValueColumnName = "amainunit.serial",
                IsRowId = true
            });

            // The FieldKey is lower-case "unitnotes" while the TKey is "UnitNotes". Anything that
            // picks this column by key must use the FieldKey spelling.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitNotes",
                FieldKey = "unitnotes",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.notes"
            });
            // "Active" is one of the four default columns, so this FieldKey must stay exactly as
            // written.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "Active",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.active"
            });
            // "Tags" is the label key, while the FieldKey "unittags" is what identifies this
            // column within this list.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "unittags",
                UiFieldDataType = UiFieldDataType.TagList,
                SqlValueColumnName = "amainunit.tags"
            });
            // Shows the customer name with the customer id attached. Because the customer join is
            // LEFT, a unit without a customer gets null in both. This visible default column is
            // separate from the hidden metacustomer column that the criteria filter uses.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "Customer",
                TKey = "Customer",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Customer,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name"
            });
            // Reads through the APARENTUNIT alias, so the value is the parent unit's serial, not
            // this unit's. A unit with no parent gets null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "UnitParentUnitID",
                TKey = "UnitParentUnitID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Unit,
                SqlIdColumnName = "aparentunit.id",
                SqlValueColumnName = "aparentunit.serial"
            });
            // Same pattern as the parent column, but through the AREPLACEDBYUNIT alias. It shows
            // the serial of the unit named by REPLACEDBYUNITID and links to that unit's id.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "UnitReplacedByUnitID",
                TKey = "UnitReplacedByUnitID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Unit,
                SqlIdColumnName = "areplacedbyunit.id",
                SqlValueColumnName = "areplacedbyunit.serial"
            });
            // Default column showing the model name, linked to the model id. It is null when the
            // unit has no model.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "UnitModel",
                TKey = "UnitModel",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.UnitModel,
                SqlIdColumnName = "aunitmodel.id",
                SqlValueColumnName = "aunitmodel.name"
            });
            // Plain boolean read straight from the unit row. It has no id column, so the cell
            // carries no link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitUnitHasOwnAddress",
                FieldKey = "UnitUnitHasOwnAddress",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.unithasownaddress"
            });
            // Another boolean from the unit row, with no id and no link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitBoughtHere",
                FieldKey = "UnitBoughtHere",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.boughthere"
            });
            // Despite the "ID" in its key, the cell shows the vendor name from the
            // PURCHASEDFROMVENDORID join, with the vendor id as its link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "UnitPurchaseFromID",
                TKey = "UnitPurchaseFromID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "avendor.id",
                SqlValueColumnName = "avendor.name"
            });
            // Free text from the unit row, with no id column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitReceipt",
                FieldKey = "UnitReceipt",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.receipt"
            });
            // Date read from the unit row. With no id column it is a plain value.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitPurchasedDate",
                FieldKey = "UnitPurchasedDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "amainunit.purchaseddate"
            });

            // Free text from the unit row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitDescription",
                FieldKey = "UnitDescription",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.description"
            });
            // The key says UnitOverrideWarranty but the SQL column is overridemodelwarranty. The
            // two names are paired only here.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitOverrideWarranty",
                FieldKey = "UnitOverrideWarranty",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.overridemodelwarranty"
            });

            // Integer read from the unit's own warrantylength column, not the model's, because
            // only amainunit is referenced.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitOverrideLength",
                FieldKey = "UnitOverrideLength",
                UiFieldDataType = UiFieldDataType.Integer,
                SqlValueColumnName = "amainunit.warrantylength"
            });
            // Boolean read from the unit's own lifetimewarranty column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitOverrideLifeTime",
                FieldKey = "UnitOverrideLifeTime",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.lifetimewarranty"
            });
            // Free text from the unit's warrantyterms column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitOverrideWarrantyTerms",
                FieldKey = "UnitOverrideWarrantyTerms",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.warrantyterms"
            });
            // Contract name through the CONTRACTID join, linked to the contract id. Its FieldKey
            // is lower-case "unitcontract".
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Contract",
                FieldKey = "unitcontract",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Contract,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name"
            });
            // The expiry date is read from the unit row, not from ACONTRACT, so its value comes
            // from the unit even when the contract join yields null.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "ContractExpires",
                FieldKey = "unitcontractexpires",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "amainunit.contractexpires"
            });
            // Boolean from the unit row, with no id column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitMetered",
                FieldKey = "UnitMetered",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "amainunit.metered"
            });
            // This and the next three text columns are free text from the unit row. They follow
            // one pattern and differ only in key and column number.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitText1",
                FieldKey = "UnitText1",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.text1"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitText2",
                FieldKey = "UnitText2",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.text2"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitText3",
                FieldKey = "UnitText3",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.text3"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitText4",
                FieldKey = "UnitText4",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "amainunit.text4"
            });

            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom1",
                FieldKey = "unitcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            // Like UnitCustom1, this reads the whole customfields column. All sixteen custom
            // definitions name that same column and differ only in their keys. None of them is
            // filterable or sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom2",
                FieldKey = "unitcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom3",
                FieldKey = "unitcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom4",
                FieldKey = "unitcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom5",
                FieldKey = "unitcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom6",
                FieldKey = "unitcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom7",
                FieldKey = "unitcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom8",
                FieldKey = "unitcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom9",
                FieldKey = "unitcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom10",
                FieldKey = "unitcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom11",
                FieldKey = "unitcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom12",
                FieldKey = "unitcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom13",
                FieldKey = "unitcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom14",
                FieldKey = "unitcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom15",
                FieldKey = "unitcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });
            // The sixteenth and last custom definition. Like the rest, it sets no UiFieldDataType
            // and no id column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitCustom16",
                FieldKey = "unitcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "amainunit.customfields"
            });

            // Hidden meta column carrying the unit's own customer id. The customer criteria filter
            // on it, so renaming this key would break that narrowing.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metacustomer",
                UiFieldDataType = UiFieldDataType.Id,
                SqlIdColumnName = "amainunit.customerid",
                SqlValueColumnName = "amainunit.customerid",
                IsMeta = true
            });

        }//eoc


        //PASS IN COMMA SEPARATED STRING OF VALUES
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            // RVal stays empty on every early return, so invalid criteria yield no filter rather
            // than an error.
            var RVal = new List<DataListFilterOption>();
            // A null criteria string is treated as empty. Each part is trimmed, so "12, 3" gives
            // the parts "12" and "3". The expected form is "id,type", with the object id first and
            // its AyaType number second.
            var criteriaList = (clientCriteria ?? "").Split(',').Select((z) => z.Trim()).ToArray();
            //deconstruct
            if (criteriaList.Length > 1)
            {
                // Fewer than two parts, a type that does not parse, a type other than Customer, a
                // bad id or an id of 0 all return an empty list. An empty list means the grid is
                // not narrowed.
                int creatorAType = 0;
                // The parts are id first, then type, so criteriaList[1] is the type. A string with
                // no comma has one part and never reaches here. A third part, as in "5,x,9", is
                // ignored.
                if (!int.TryParse(criteriaList[1], out creatorAType))
                    return RVal;
                // The cast does not check that the number is a defined AyaType. The next line
                // rejects anything other than Customer.
                var creatorAct = (AyaType)creatorAType;
                if (creatorAct != AyaType.Customer) return RVal;
                long creatorId = 0;
                // criteriaList[0] must parse as a long, so "abc,n" returns the empty list here. A
                // negative id parses and is not caught by the zero check below.
                if (!long.TryParse(criteriaList[0], out creatorId)) return RVal;
                if (creatorId == 0) return RVal;

                // This test repeats the check made just above and is always true once reached.
                if (creatorAct == AyaType.Customer)
                {
                    // Reached only for a Customer type with a nonzero id, so at most one filter
                    // option is ever produced.
                    DataListFilterOption dlfo = new DataListFilterOption();
                    // This must equal the FieldKey of the hidden meta definition at the end of the
                    // constructor.
                    dlfo.Column = "metacustomer";
                    // The trimmed id text is used as the filter value, matched against the hidden
                    // metacustomer column.
                    dlfo.Items.Add(new DataListColumnFilter { value = criteriaList[0], op = "=" });
                    // Worked example: if n is Customer's type number, " 57 , n " trims to "57" and
                    // "n" and passes every check. That adds a single option meaning metacustomer =
                    // "57".
                    RVal.Add(dlfo);
                }
            }
            // The result is either empty or holds the single customer filter.
            return RVal;
        }//eof datalist internal criteria

    }//eoc
}//eons
