using System.Collections.Generic;
using System.Linq;
using AyaNova.Models;

namespace AyaNova.DataList
{
    internal static class DataListSqlFilterOrderByBuilder
    {
        /// <summary>
        /// ORDER BY from the sort columns ("+" ascending, "-" descending) in the order given, then
        /// the row id so that pages never overlap. Unknown, meta and unsortable columns are skipped.
        /// </summary>
        internal static string DataFilterToSQLOrderBy(List<DataListFieldDefinition> fieldDefinitions, AyaNova.Models.DataListProcessingBase options)
        {
            var parts = new List<string>();
            foreach (var sort in options.SortBy ?? new Dictionary<string, string>())
            {
                var f = fieldDefinitions.FirstOrDefault(z => z.FieldKey == sort.Key);
                if (f == null || f.IsMeta || !f.IsSortable || f.IsCustomField) continue;
                var col = f.GetSqlValueColumnName();
                if (parts.Any(p => p.StartsWith(col + " "))) continue;
                parts.Add(col + (sort.Value == "-" ? " DESC" : " ASC"));
            }
            var rowId = fieldDefinitions.FirstOrDefault(z => z.IsRowId && !string.IsNullOrWhiteSpace(z.SqlIdColumnName));
            if (rowId != null && !parts.Any(p => p.StartsWith(rowId.SqlIdColumnName + " ")))
                parts.Add(rowId.SqlIdColumnName + " ASC");
            if (parts.Count == 0) return string.Empty;
            return "ORDER BY " + string.Join(", ", parts);
        }
    }
}
