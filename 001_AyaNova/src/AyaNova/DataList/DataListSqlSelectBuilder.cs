using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// The SELECT part of a data list query and where each SQL column lands in a row.
    /// </summary>
    internal class SqlSelectBuilderResult
    {
        internal string Select { get; set; }
        //sql column expression (e.g. "acustomer.name") -> its ordinal in the reader
        internal Dictionary<string, int> map { get; set; } = new Dictionary<string, int>();
    }

    internal static class DataListSqlSelectBuilder
    {
        /// <summary>
        /// Selects, once each, the value, id, type and colour columns of every requested field;
        /// keys not in the list's definitions are left out.
        /// </summary>
        internal static SqlSelectBuilderResult BuildForDataTableListResponse(List<DataListFieldDefinition> fieldDefinitions, List<string> columnKeys)
        {
            var ret = new SqlSelectBuilderResult();
            var columns = new List<string>();
            void add(string sqlColumn)
            {
                if (string.IsNullOrWhiteSpace(sqlColumn) || ret.map.ContainsKey(sqlColumn)) return;
                ret.map.Add(sqlColumn, columns.Count);
                columns.Add(sqlColumn);
            }
            foreach (var key in columnKeys ?? new List<string>())
            {
                var f = fieldDefinitions.FirstOrDefault(z => z.FieldKey == key);
                if (f == null) continue;
                add(f.GetSqlValueColumnName());
                add(f.SqlIdColumnName);
                add(f.SqlATypeColumnName);
                add(f.SqlColorColumnName);
            }
            //a list always has its row id so a query never selects nothing
            if (columns.Count == 0)
                add(RowIdColumn(fieldDefinitions));
            ret.Select = "SELECT " + string.Join(", ", columns);
            return ret;
        }

        /// <summary>
        /// Selects only the row id column, for lists of the ids of the matching rows.
        /// </summary>
        internal static string BuildForIdListResponse(List<DataListFieldDefinition> fieldDefinitions, AyaNova.Models.DataListProcessingBase options)
        {
            return "SELECT " + RowIdColumn(fieldDefinitions);
        }

        internal static string RowIdColumn(List<DataListFieldDefinition> fieldDefinitions)
        {
            var rowId = fieldDefinitions.FirstOrDefault(z => z.IsRowId && !string.IsNullOrWhiteSpace(z.SqlIdColumnName));
            if (rowId == null)
                throw new ArgumentOutOfRangeException("fieldDefinitions", "Data list has no row id column");
            return rowId.SqlIdColumnName;
        }
    }
}
