/*
 * Defines a restock list that reads every row from the viewrestockrequired view. Because of that,
 * the column names below are unqualified, and any quantity calculation is done in the view, not
 * here. The constructor sets the from clause, the allowed roles, nine default columns and a
 * two-key sort, then adds one field definition per column. Each SqlIdColumnName and
 * SqlValueColumnName has to name a column the view returns.
 */
using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{
    internal class PartRestockDataList : DataListProcessingBase
    {
        public PartRestockDataList(long translationId)
        {
            DefaultListAType = AyaType.PartInventoryRestock;
            // There is a single source with no joins, which is why no column below carries a table
            // prefix.
            SQLFrom =
@"FROM viewrestockrequired";

            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the full-read and change role masks for the restock type into one mask.
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;//anyone with something other than no rights can do this

            // All nine names are FieldKeys defined below. PartDescription is defined but left out
            // of the default set.
            DefaultColumns = new List<string>() { "PartName", "PartWarehouseName", "PartWholesalerID", "PartAlternativeWholesalerID", "PartManufacturerID", "PartByWarehouseInventoryMinStockLevel", "PartInventoryBalance", "PartByWarehouseInventoryQuantityOnOrder", "PartByWarehouseInventoryReorderQuantity" };
            // Two sort keys are listed, part name first and then warehouse name, both with "+".
            DefaultSortBy = new Dictionary<string, string>() { { "PartName", "+" }, { "PartWarehouseName", "+" } };

            FieldDefinitions = new List<DataListFieldDefinition>();

            // The id column partid and AType Part tie the part name to a part record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartName",
                FieldKey = "PartName",
                AType = AyaType.Part,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "partid",
                SqlValueColumnName = "partname"
            }
            );

            // This field shares partid with PartName, so both cells point to the same part record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartDescription",
                FieldKey = "PartDescription",
                AType = AyaType.Part,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "partid",
                SqlValueColumnName = "partdescription"
            }
            );


            // The warehouse name is read from displaywarehouse while its id comes from
            // partwarehouseid.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartWarehouseName",
                FieldKey = "PartWarehouseName",
                AType = AyaType.PartWarehouse,
                UiFieldDataType = UiFieldDataType.Text,
                SqlIdColumnName = "partwarehouseid",
                SqlValueColumnName = "displaywarehouse"
            }
            );


            // The id column is spelled manufacturerid. It must match the view's column exactly, so
            // renaming it here alone breaks the query.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "PartManufacturerID",
                TKey = "PartManufacturerID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "manufacturerid",
                SqlValueColumnName = "displaymanufacturer"
            }
            );

            // Wholesaler, alternative wholesaler and manufacturer all use AType Vendor. They
            // differ only in the id and display columns they read from the view.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "PartWholesalerID",
                TKey = "PartWholesalerID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "wholesalerid",
                SqlValueColumnName = "displaywholesaler"
            }
            );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                FieldKey = "PartAlternativeWholesalerID",
                TKey = "PartAlternativeWholesalerID",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.Vendor,
                SqlIdColumnName = "alternativewholesalerid",
                SqlValueColumnName = "displayalternativewholesaler"
            }
            );


            // The quantity fields from here on are Number values with no id column, so they link
            // to no record.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartByWarehouseInventoryMinStockLevel",
                FieldKey = "PartByWarehouseInventoryMinStockLevel",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "minimumquantity"
            }
            );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartInventoryBalance",
                FieldKey = "PartInventoryBalance",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "balance"
            }
            );

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartByWarehouseInventoryQuantityOnOrder",
                FieldKey = "PartByWarehouseInventoryQuantityOnOrder",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "onorderquantity"
            }
            );

            // The reorder quantity key shows the view's requiredquantity column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "PartByWarehouseInventoryReorderQuantity",
                FieldKey = "PartByWarehouseInventoryReorderQuantity",
                UiFieldDataType = UiFieldDataType.Number,
                SqlValueColumnName = "requiredquantity"
            }
            );

        }//cnstr

    }//eoc

}//eons
