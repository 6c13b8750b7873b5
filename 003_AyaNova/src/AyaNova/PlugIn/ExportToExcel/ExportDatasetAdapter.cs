/*
 * Builds a DataTable's columns and rows from an object, a list, a list source or a DataView,
 * reading values by reflection. The Fill overloads chain from DataSet to named table to DataTable.
 * Each run first rebuilds the shared fieldCols list with FillColumnsSchema, then hands the source
 * to FillDataTable. FillDataTable unwraps list sources and wraps single objects, so the rows
 * always come from an IList. The five-argument Fill stores the selected IDs, localized text and ID
 * property name in fields before the chain starts. GetPropertyValue and GetStringValue read one
 * named value from a row object.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using GZTW.AyaNova.BLL;
using CSLA;


namespace AyaNova.Plugin.ExportToExcel
{
   /// <summary>
   /// Fills a DataTable with the properties of an object or collection of objects.
   /// </summary>
   public partial class ExportDatasetAdapter
   {
      #region Explicit Constructors

      /// <summary>
      /// Create a new instance of the <see cref="ExportDatasetAdapter"/> class.
      /// </summary>
      public ExportDatasetAdapter() 
      {
      }

      #endregion


      #region ColumnInfo

      /// <summary>
      /// A structure that stores the name of a column and its data type.
      /// </summary>
      public struct ColumnInfo
      {
         /// <summary>
         /// These are set directly by the schema builders in this class; other code only reads them
         /// through the two properties below.
         /// </summary>
         internal string columnName;
         internal Type columnType;

         /// <summary>
         /// Gets the name of the column.
         /// </summary>
         /// <value>The name of the column.</value>
         public string ColumnName
         {
            get { return this.columnName; }
         }

         /// <summary>
         /// Gets the type of the column.
         /// </summary>
         /// <value>The type of the column.</value>
         public Type ColumnType
         {
            get { return this.columnType; }
         }
      }

      /// <summary>
      /// This and the next three fields are set only by the five-argument Fill, so calls through
      /// the other overloads keep whatever values the last such call left.
      /// </summary>
      private  List<System.Guid> _selectedItems;

      /// <summary>
      /// FillColumnsSchema clears and rebuilds this list on every call, so it only holds the schema
      /// of the most recent source.
      /// </summary>
      private List<ColumnInfo> fieldCols = new List<ColumnInfo>();
      /// <summary>
      /// When a reflected property has this name, a Guid column called guID is inserted just before
      /// that property's column.
      /// </summary>
      private string idField;
      LocalizedTextTable _localizedText;
      #endregion


      #region GetDataSourceColumns

      /// <summary>
      /// Get a list of available columns with their data types for a specified datasource.
      /// </summary>
      /// <param name="source">The datasource.</param>
      /// <returns>A list of available columns with their data types.</returns>
      public List<ColumnInfo> GetDataSourceColumns(object source)
      {
         // This returns the live fieldCols list, not a copy, so a later GetDataSourceColumns or
         // Fill call clears and refills the list the caller already holds.
         FillColumnsSchema(source);
         return fieldCols;
      }
      #endregion

      #region Fill - DataSet

      /// <summary>
      /// Fills a specific <see cref="DataSet"/> and a <see cref="DataTable">DataTable</see>
      /// which is named like the type of the data source. 
      /// </summary>
      /// <param name="ds"><see cref="DataSet"/> to fill.</param>
      /// <param name="source">The source object to be filled.</param>
      public void Fill(DataSet ds, object source, List<Guid> SelectedItems, LocalizedTextTable LocaleText, string IDField)
      {
              _localizedText = LocaleText;
              _selectedItems = SelectedItems;
              this.idField = IDField;
              // The table is named after the runtime type, so a List<T> source gives the table
              // name "List`1". A null source throws at GetType here.
              var tableName = source.GetType().Name;
              this.Fill(ds, tableName, source);
             
      }

      /// <summary>
      /// Fills a specific <see cref="DataSet"/> and a named <see cref="DataTable">DataTable</see>
      /// for a specified source object.
      /// </summary>
      /// <param name="ds"><see cref="DataSet"/> to fill.</param>
      /// <param name="tableName"><see cref="DataTable"/>'s name.</param>
      /// <param name="source">The source object to be filled.</param>
      public void Fill(DataSet ds, string tableName, object source)
      {
          // An existing table with this name is reused and filled again. A missing one is created
          // and filled, and only then added to the DataSet.
          DataTable dt = ds.Tables[tableName];
          bool exist = dt != null;

          if (!exist)
          {
              dt = new DataTable(tableName);
          }

          this.Fill(dt, source);

          if (!exist)
          {
              ds.Tables.Add(dt);
          }


      }


      #endregion

      #region Fill - DataTable

      /// <summary>
      /// Fills a specific <see cref="DataTable"/> with the properties of an object or collection of objects.
      /// </summary>
      /// <param name="source">The source object to be filled.</param>
      public void Fill(DataTable dt, object source)
      {
         // The schema must be built before the rows, because FillDataTable stops early when
         // fieldCols is empty. A null source reaches GetType in the schema step and throws there,
         // before FillDataTable's null check is reached.
         FillColumnsSchema(source);
         FillDataTable(dt, source);
      }

      #endregion



      #region FillDataTable

      private void FillDataTable(DataTable dt, object source)
      {
         if (source == null)
            return;
         // An empty list yields no columns, so nothing is written and the table stays as it was.
         if (fieldCols.Count <= 0)
             return;

         // A list source is unwrapped to its inner list and fed back through this method, so it
         // takes the IList path below.
         if (source is IListSource)
         {
            // This pauses an attached debugger whenever this path runs; without a debugger the
            // check is false and execution simply continues.
            if (System.Diagnostics.Debugger.IsAttached)
               System.Diagnostics.Debugger.Break();
            FillDataTable(dt, ((IListSource)source).GetList());
            return;
         }

         if (source is IList)
         {
             FillDataTable(dt, (IList)source);
            return;
         }
         if (System.Diagnostics.Debugger.IsAttached)
            System.Diagnostics.Debugger.Break();
         // Any other single object is wrapped in a one-item ArrayList, so it is written as one row
         // through the same IList overload. The index returned by Add is not needed.
         ArrayList al = new ArrayList();
         int dummy = al.Add(source);
         FillDataTable(dt, (IList)al);
      }

      #endregion

      #region FillColumnsSchema

      private void FillColumnsSchema(object source)
      {
         // Unwrapping happens before the type checks, so a list source whose list is a DataView
         // still takes the DataView branch.
         if (source is IListSource)
            source = ((IListSource)source).GetList();

         fieldCols.Clear();

         // DataView is tested before IList because DataView also implements IList. In the other
         // order its columns would come from reflecting over a DataRowView instead of from the
         // underlying table.
         if (source is DataView)
         {
            FillColumnsSchema((DataView)source);
            return;
         }

         if (source is IList)
         {
            FillColumnsSchema((IList)source);
            return;
         }

         FillColumnsSchema_Unknown(source);
      }

      /// <summary>
      /// This takes the full column set of dv.Table, with names and types in table order.
      /// </summary>
      private void FillColumnsSchema(DataView dv)
      {
         for (int i = 0; i < dv.Table.Columns.Count; i++)
         {
            ColumnInfo ci;
            ci.columnName = dv.Table.Columns[i].ColumnName;
            ci.columnType = dv.Table.Columns[i].DataType;
            fieldCols.Add(ci);
         }
      }

      private void FillColumnsSchema(IList list)
      {
         // Only the first item decides the schema, so the list is treated as holding one kind of
         // item. An empty list leaves fieldCols empty.
         if (list.Count <= 0)
            return;

         object firstItem = list[0];

         // A list of primitives such as ints gets a single column typed as the first item's type.
         if (firstItem is ValueType && firstItem.GetType().IsPrimitive)
         {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            ColumnInfo ci;
            ci.columnName = "Nothing";
            ci.columnType = firstItem.GetType();
            fieldCols.Add(ci);
            return;
         }

         // A list of strings likewise gets a single string column.
         if (firstItem is string)
         {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            ColumnInfo ci;
            ci.columnName = "Text";
            ci.columnType = typeof(string);
            fieldCols.Add(ci);
            return;
         }

         FillColumnsSchema_Unknown(firstItem);
      }

      private void FillColumnsSchema_Unknown(object item)
      {
          Type itemType = item.GetType();

          // GetProperties and GetFields are called without binding flags, so only public instance
          // and static members are seen. Property columns come first, then field columns, each in
          // the order reflection returns them.
          PropertyInfo[] pi = itemType.GetProperties();
          for (int n = 0; n < pi.Length; n++)
          {
              if ( pi[n].CanRead == false)
                  continue;
              ColumnInfo ci;
              ci.columnName = pi[n].Name;
              // The guID column is added before the type checks below. So for an ID property of
              // type Guid the result is just guID: idField "ID" with a Guid ID property adds guID,
              // then skips ID itself.
              if (pi[n].Name == this.idField)
              {
                  ColumnInfo ci2;
                  ci2.columnName = "guID";
                  ci2.columnType = typeof(System.Guid);
                  fieldCols.Add(ci2);
              }

              Type PropType = pi[n].PropertyType;
              // Grid cell wrapper types map to plain column types: name/value cells become string
              // columns, while relative-time cells and object-typed properties become object
              // columns.
              if (PropType == typeof(GridNameValueCellItem))
              {
                  ci.columnType = typeof(string);
              }
              else if (PropType == typeof(object))
              {
                  ci.columnType = typeof(object);
              }
              else if(PropType == typeof(GridRelativeTimeCellItem))
              {
                  ci.columnType = typeof(object);
              }
              else if (PropType == typeof(System.Guid))
              {
                  // Any other Guid property gets no column at all.
                  continue;
              }
              else if (PropType == typeof(PartSerialPickList))
              {
                  // This adds a string column under the property name and skips the shared Add
                  // below; the result matches setting ci.columnType to string.
                  ColumnInfo ci2;
                  ci2.columnName = ci.columnName;
                  ci2.columnType = typeof(string);
                  fieldCols.Add(ci2);
                  continue;

              }
              else
              {
                  ci.columnType = PropType;
              }

              fieldCols.Add(ci);
          }

          FieldInfo[] fi = itemType.GetFields();
          for (int n = 0; n < fi.Length; n++)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              // Public fields become columns with their declared type, after all the property
              // columns.
              ColumnInfo ci;
              ci.columnName = fi[n].Name;
              ci.columnType = fi[n].FieldType;

              fieldCols.Add(ci);
          }
      }

      #endregion


      #region GetValue

      /// <summary>
      /// For DataRowView, primitive and string targets this returns text. For any other target it
      /// returns the raw value of the named property, falling back to a public field of the same
      /// name.
      /// </summary>
      private object GetPropertyValue(object target, string propertyName)
      {

          DataRowView drv = target as DataRowView;
          if (drv != null)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              // For a DataRowView the name is a column name. The cell comes back as its ToString
              // text, so a DBNull cell gives an empty string.
              return ((DataRowView)target)[propertyName].ToString();
          }
          else if (target is ValueType && target.GetType().IsPrimitive)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              if (target == null)
                  return string.Empty;
              return target.ToString();
          }
          else if (target is string)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              return (target == null) ? string.Empty : target.ToString();
          }
          
          // Any failure in this block is caught below and rethrown as a new DataException that
          // wraps it, including the DataException thrown for a missing member. A null target also
          // ends up here, because GetType throws.
          try
          {
              Type targetType = target.GetType();
              PropertyInfo pi = targetType.GetProperty(propertyName);
              if (pi == null || pi.CanRead == false)
              {
                  FieldInfo fi = targetType.GetField(propertyName);
                  if (fi == null)
                      throw new DataException("Unable to access '" + propertyName);
                  return fi.GetValue(target);
              }
              object propValue = pi.GetValue(target, null);
              // A null property value is returned as null, whereas GetStringValue turns it into an
              // empty string.
              if (propValue == null)
                  return null;

              return propValue;
          }
          catch (Exception ex)
          {
              throw new DataException("Unable to access '" + propertyName, ex);
          }
      }

      /// <summary>
      /// This uses the same lookup order as GetPropertyValue, but every result is converted to
      /// text.
      /// </summary>
      private string GetStringValue(object target, string propertyName)
      {

          DataRowView drv = target as DataRowView;
          if (drv != null)
          {          
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              return ((DataRowView)target)[propertyName].ToString();
          }
          else if (target is ValueType && target.GetType().IsPrimitive)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              return (target == null) ? string.Empty : target.ToString();
          }
          else if (target is string)
          {
              if (System.Diagnostics.Debugger.IsAttached)
                  System.Diagnostics.Debugger.Break();
              return (target == null) ? string.Empty : target.ToString();
          }

          try
          {
              Type targetType = target.GetType();
              PropertyInfo pi = targetType.GetProperty(propertyName);
              if (pi == null || pi.CanRead == false)
              {
                  FieldInfo fi = targetType.GetField(propertyName);
                  if (fi == null)
                      throw new DataException("Unable to access '" + propertyName);
                  // A null field value makes ToString throw inside the try, and that surfaces as a
                  // DataException.
                  return fi.GetValue(target).ToString();
              }
              object propValue = pi.GetValue(target, null);
              if (propValue == null)
                  return "";
             
              return propValue.ToString();
          }
          catch (Exception ex)
          {
              throw new DataException("Unable to access '" + propertyName, ex);
          }
      }

      #endregion


   }

  

}
