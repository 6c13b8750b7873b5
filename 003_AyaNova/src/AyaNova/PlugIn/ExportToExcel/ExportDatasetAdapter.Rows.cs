using System;
using System.Collections;
using System.Data;
using GZTW.AyaNova.BLL;

namespace AyaNova.Plugin.ExportToExcel
{
   /// <summary>
   /// The list half of the adapter: the columns found by the schema pass and the selected rows.
   /// </summary>
   public partial class ExportDatasetAdapter
   {
      #region FillDataTable - IList

      private void FillDataTable(DataTable dt, IList list)
      {
         // A reused table keeps its columns; DataTable takes no Nullable<> column type.
         foreach (ColumnInfo ci in fieldCols)
         {
            if (!dt.Columns.Contains(ci.columnName))
               dt.Columns.Add(ci.columnName, Nullable.GetUnderlyingType(ci.columnType) ?? ci.columnType);
         }

         foreach (object item in list)
         {
            // The row's id is read from the id field: a grid cell carries it in Value.
            Guid id = Guid.Empty;
            if (!string.IsNullOrEmpty(idField))
            {
               object idValue = GetPropertyValue(item, idField);
               if (idValue is GridNameValueCellItem)
                  id = ((GridNameValueCellItem)idValue).Value;
               else if (idValue is Guid)
                  id = (Guid)idValue;
            }

            // Only the rows the user selected are exported.
            if (_selectedItems != null && !string.IsNullOrEmpty(idField) && !_selectedItems.Contains(id))
               continue;

            DataRow row = dt.NewRow();
            foreach (ColumnInfo ci in fieldCols)
            {
               object value;
               if (ci.columnName == "guID")
                  value = id;
               else if (ci.columnType == typeof(string))
                  value = GetStringValue(item, ci.columnName);
               else
                  value = GetPropertyValue(item, ci.columnName);
               row[ci.columnName] = value ?? DBNull.Value;
            }
            dt.Rows.Add(row);
         }
      }

      #endregion
   }
}
