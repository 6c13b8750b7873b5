/*
 * Describes the unit model grid. The constructor sets the base type, a FROM clause that adds each
 * model's vendor, the roles allowed to open the list, the default columns and sort, and one field
 * definition per column. The class does not implement the internal criteria interface, so nothing
 * here narrows the rows. DefaultColumns and DefaultSortBy refer to definitions by FieldKey. Each
 * SQL expression must use the aunitmodel or avendor alias that SQLFrom declares.
 */
using System;
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{

    /// <summary>
    /// Grid definition for unit models, with each model's vendor. It has no internal criteria, so
    /// the whole table is always listed.
    /// </summary>
    internal class UnitModelDataList : DataListProcessingBase
    {
        /// <summary>
        /// The constructor only assigns properties and runs no query. Every column except the
        /// vendor column reads from the aunitmodel row. Definitions are added in the order listed.
        /// </summary>
        public UnitModelDataList(long translationId)
        {
            // This must be set before the role lookup below, which reads DefaultListAType.
            DefaultListAType = AyaType.UnitModel;
            // The vendor is LEFT joined so models without a vendor still appear.
            SQLFrom = @"from aunitmodel left join avendor on (aunitmodel.vendorid=avendor.id)";

            //ACCESS
            //Are you you allowed to read the base object type to use this list at all?
            BizRoleSet objectPerms = BizRoles.GetRoleSet(DefaultListAType);
            // Any role that can read the full unit model record, or change unit models, may use
            // this list.
            AllowedRoles = objectPerms.ReadFullRecord | objectPerms.Change;

            //KEEPING IN MIND THE ALLOWED TO SEE RULES FOR CUSTOMIZATION OF FIELDS
            //Set the default visible columns
            DefaultColumns = new List<string>{
                "UnitModelName",
                "UnitModelVendorID",
                "Active"
            };
            // "+" sorts ascending, so models open in name order.
            DefaultSortBy = new Dictionary<string, string> { { "UnitModelName", "+" } };
            // A new list is built on each construction. "UnitModelName", "UnitModelVendorID" and
            // "Active" from DefaultColumns, and "UnitModelName" from DefaultSortBy, must each
            // match a FieldKey added here.
            FieldDefinitions = new List<DataListFieldDefinition>();

            //REQUIRED INC THIS ALWAYS
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelName",
                FieldKey = "UnitModelName",
                AType = AyaType.UnitModel,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aunitmodel.id",
                SqlValueColumnName = "aunitmodel.name",
                IsRowId = true
            });


            // "Active" is a default column. It has the same FieldKey as the unit list's active
            // column, but here it is read from the aunitmodel row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "Active",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aunitmodel.active"
            });
            // "Tags" is the label key. The FieldKey "unitmodeltags" is what identifies this column
            // within this list.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "unitmodeltags",
                UiFieldDataType = UiFieldDataType.TagList,
                SqlValueColumnName = "aunitmodel.tags"
            });
            // The displayed value is the vendor name, with the vendor id attached so the cell
            // links to that vendor.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "UnitModelVendorID",
                TKey = "UnitModelVendorID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "avendor.id",
                SqlValueColumnName = "avendor.name"
            });
            // Free text from the model row. With no id column, the cell carries no link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelUPC",
                FieldKey = "UnitModelUPC",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aunitmodel.upc"
            });
            // Boolean read from the model row. The unit list has its own lifetime column, which
            // reads the unit's row instead.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelLifeTimeWarranty",
                FieldKey = "UnitModelLifeTimeWarranty",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aunitmodel.lifetimewarranty"
            });
            // Date read from the model row, with no id column.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelIntroducedDate",
                FieldKey = "UnitModelIntroducedDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aunitmodel.introduceddate"
            });
            // The discontinued flag and the discontinued date below are separate columns. Nothing
            // here ties them together, so a row can show one without the other.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelDiscontinued",
                FieldKey = "UnitModelDiscontinued",
                UiFieldDataType = UiFieldDataType.Boolean,
                SqlValueColumnName = "aunitmodel.discontinued"
            });
            // Date read from the model row, independent of the flag above.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelDiscontinuedDate",
                FieldKey = "UnitModelDiscontinuedDate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "aunitmodel.discontinueddate"
            });
            // Integer warranty length from the model row. The unit list reads a column of the same
            // name from the unit row, so the two grids can show different lengths.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelWarrantyLength",
                FieldKey = "UnitModelWarrantyLength",
                UiFieldDataType = UiFieldDataType.Integer,
                SqlValueColumnName = "aunitmodel.warrantylength"
            });
            // Free text warranty terms from the model row.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelWarrantyTerms",
                FieldKey = "UnitModelWarrantyTerms",
                UiFieldDataType = UiFieldDataType.Text,
                SqlValueColumnName = "aunitmodel.warrantyterms"
            });
            //CUSTOM FIELDS
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom1",
                FieldKey = "unitmodelcustom1",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            // Like UnitModelCustom1, this reads the whole aunitmodel.customfields column. It is
            // neither filterable nor sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom2",
                FieldKey = "unitmodelcustom2",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            // All sixteen custom definitions name the same SQL column. Only their TKey and
            // FieldKey numbers tell them apart.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom3",
                FieldKey = "unitmodelcustom3",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            // Custom definitions set no UiFieldDataType and no id column, so they carry no link.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom4",
                FieldKey = "unitmodelcustom4",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom5",
                FieldKey = "unitmodelcustom5",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom6",
                FieldKey = "unitmodelcustom6",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom7",
                FieldKey = "unitmodelcustom7",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom8",
                FieldKey = "unitmodelcustom8",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom9",
                FieldKey = "unitmodelcustom9",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            // The tenth custom definition, following the same pattern as the others.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom10",
                FieldKey = "unitmodelcustom10",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom11",
                FieldKey = "unitmodelcustom11",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom12",
                FieldKey = "unitmodelcustom12",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom13",
                FieldKey = "unitmodelcustom13",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom14",
                FieldKey = "unitmodelcustom14",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom15",
                FieldKey = "unitmodelcustom15",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });
            // The sixteenth and last custom definition. Like the rest, it names
            // aunitmodel.customfields and is neither filterable nor sortable.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "UnitModelCustom16",
                FieldKey = "unitmodelcustom16",
                IsCustomField = true,
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "aunitmodel.customfields"
            });

        }//eoc



    }//eoc
}//eons
