/*
 * Builds the WHERE conditions for data list queries from the client's filters.
 * DataFilterToSQLCriteria looks up each filter's field definition and sends every item through
 * ColumnCriteria, which picks a text, number, true/false, tag or date builder by the field's data
 * type. Every builder writes values through one bind delegate. That delegate is either Literal,
 * which writes a typed SQL literal, or a closure that appends to the caller's parameter list and
 * returns its "@fltN" name. AddParameters then copies that same list onto the command. Relative
 * date tokens become ranges in RelativeRange, measured from the client's time stamp, and the SQL
 * uses PostgreSQL casts and array operators.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.DataList
{
    /// <summary>
    /// Turns data list filters into SQL conditions. Each filter column's items are joined with AND
    /// (or OR when the filter is "Any"); the columns are joined with AND.
    /// Operators are those of DataListFilterComparisonOperator. Dates take either a date/time
    /// (ISO 8601) or a relative span such as "*thisweek*", worked out in the client's own time
    /// zone from its time stamp. Tags take one tag or several separated by commas.
    /// With a parameter list the user's values become command parameters; the string helpers used
    /// inside other queries (KPIs) write values as typed, quoted literals.
    /// </summary>
    internal static class DataListSqlFilterCriteriaBuilder
    {
        /// <summary>
        /// Stands for a blank or missing operator; every branch that accepts equality treats it as
        /// "=".
        /// </summary>
        internal const string NoOperator = "no-operator";

        /// <summary>
        /// WHERE clause for all filters of the options, or an empty string when there are none.
        /// Values go into parameters (name, value) when a list is given. A filter on a column the
        /// list doesn't have, or a value that doesn't fit the column, is an ArgumentOutOfRangeException.
        /// </summary>
        internal static string DataFilterToSQLCriteria(List<DataListFieldDefinition> fieldDefinitions, AyaNova.Models.DataListProcessingBase options, List<KeyValuePair<string, object>> parameters = null)
        {
            // Without a parameter list, values are spliced into the SQL text as literals.
            Func<object, string> bind = Literal;
            if (parameters != null)
                bind = v =>
                {
                    // Names come from the list's current count, so with an empty list the first
                    // two values become flt0 and flt1.
                    var name = "flt" + parameters.Count;
                    parameters.Add(new KeyValuePair<string, object>(name, v));
                    // The SQL text carries the "@" prefix, but the stored key doesn't;
                    // AddParameters uses the bare key as the parameter name.
                    return "@" + name;
                };

            var clauses = new List<string>();
            // A null filter list is treated the same as no filters.
            foreach (var filter in options.Filter ?? new List<DataListFilterOption>())
            {
                // Filters with no items are skipped so that no empty "()" group is written.
                if (filter.Items == null || filter.Items.Count == 0) continue;
                var f = fieldDefinitions.FirstOrDefault(z => z.FieldKey == filter.Column);
                // Custom fields are rejected along with unknown columns.
                if (f == null || f.IsCustomField)
                    throw new ArgumentOutOfRangeException("filter", $"Column \"{filter.Column}\" can't be filtered in this list");
                // The definition stores the type as a DataListTypeCode, which converts to int and
                // is cast back to the enum here.
                var type = (UiFieldDataType)(int)f.UiFieldDataType;
                var col = f.GetSqlValueColumnName();
                // ToList runs the builders now, in item order, so parameter names follow the order
                // of the items.
                var items = filter.Items.Select(i => ColumnCriteria(col, type, i.op, i.value, options.ClientTimeStamp, bind)).ToList();
                // For example, two items on one column with Any set give "(c = @flt0 OR c =
                // @flt1)".
                clauses.Add("(" + string.Join(filter.Any ? " OR " : " AND ", items) + ")");
            }
            // Returns empty rather than a bare "WHERE" so callers can append the result
            // unconditionally.
            if (clauses.Count == 0) return string.Empty;
            return "WHERE " + string.Join(" AND ", clauses);
        }

        /// <summary>
        /// Puts the parameters collected by DataFilterToSQLCriteria on a command.
        /// </summary>
        internal static void AddParameters(DbCommand command, List<KeyValuePair<string, object>> parameters)
        {
            // Existing parameters are removed first, so the command ends up with exactly the
            // collected list.
            command.Parameters.Clear();
            foreach (var p in parameters)
            {
                var dp = command.CreateParameter();
                dp.ParameterName = p.Key;
                // A null value is sent as DBNull, matching the NULL that Literal writes.
                dp.Value = p.Value ?? DBNull.Value;
                command.Parameters.Add(dp);
            }
        }

        /// <summary>
        /// One condition on one column (no leading AND), values written as literals.
        /// </summary>
        internal static string DataFilterToColumnCriteria(string sqlColumn, UiFieldDataType dataType, string op, string value, DateTimeOffset clientTimeStamp)
        {
            // Passes Literal as the binder, so the returned condition needs no parameters on the
            // command.
            return ColumnCriteria(sqlColumn, dataType, op, value, clientTimeStamp, Literal);
        }

        /// <summary>
        /// " AND (...)" requiring all of the tags (or any of them), or an empty string for no tags.
        /// </summary>
        internal static string TagFilterToSqlCriteriaHelper(string sqlColumn, List<string> tags, bool any)
        {
            // Blank entries and duplicates are removed after normalising, so a list of blanks
            // yields an empty string.
            var normalized = NormalizedTags(tags);
            if (normalized.Length == 0) return string.Empty;
            // The leading " AND " lets the result be appended to an existing WHERE clause.
            return " AND (" + TagCondition(sqlColumn, normalized, any, Literal) + ")";
        }

        private static string ColumnCriteria(string col, UiFieldDataType type, string op, string value, DateTimeOffset clientTimeStamp, Func<object, string> bind)
        {
            // A blank operator becomes NoOperator, and any other operator is trimmed before being
            // compared.
            op = string.IsNullOrWhiteSpace(op) ? NoOperator : op.Trim();
            //"*NULL*" asks for rows with no value ("=") or with one ("!=")
            if (value == "*NULL*")
            {
                // The "*NULL*" marker is tested before the type dispatch, so it works for every
                // column type, but only in that exact letter case.
                if (op == DataListFilterComparisonOperator.NotEqual) return $"{col} IS NOT NULL";
                if (op == DataListFilterComparisonOperator.Equality || op == NoOperator) return $"{col} IS NULL";
                throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid with *NULL*");
            }
            // Date, DateTime and Time all go to DateCriteria, but only Date gets whole-day
            // handling.
            if (type == UiFieldDataType.Date || type == UiFieldDataType.DateTime || type == UiFieldDataType.Time)
                return DateCriteria(col, type == UiFieldDataType.Date, op, value, clientTimeStamp, bind);
            if (type == UiFieldDataType.Tags)
                return TagsCriteria(col, op, value, bind);
            if (type == UiFieldDataType.Bool || type == UiFieldDataType.Boolean)
                return BoolCriteria(col, op, value, bind);
            if (type == UiFieldDataType.Decimal || type == UiFieldDataType.Integer || type == UiFieldDataType.InternalId
                || type == UiFieldDataType.Money || type == UiFieldDataType.Currency || type == UiFieldDataType.Enum)
                return NumberCriteria(col, op, value, bind);
            // Any type not matched above, listed or not, is compared as text.
            return TextCriteria(col, op, value, bind);
        }

        /// <summary>
        /// Maps the ordering operators to SQL; text-only operators such as StartsWith throw here if
        /// they reach a number or date column.
        /// </summary>
        private static string Compare(string op)
        {
            switch (op)
            {
                case DataListFilterComparisonOperator.Equality:
                case NoOperator:
                    return "=";
                case DataListFilterComparisonOperator.NotEqual: return "<>";
                case DataListFilterComparisonOperator.GreaterThan: return ">";
                case DataListFilterComparisonOperator.GreaterThanOrEqualTo: return ">=";
                case DataListFilterComparisonOperator.LessThan: return "<";
                case DataListFilterComparisonOperator.LessThanOrEqualTo: return "<=";
                default: throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid here");
            }
        }

        //empty value: "=" means no value, "!=" means has a value
        private static string EmptyCriteria(string col, string op, bool isText)
        {
            // For text, an empty string also counts as having no value, so "=" with "" matches
            // both NULL and ''.
            var empty = isText ? $"({col} IS NULL OR {col} = '')" : $"{col} IS NULL";
            if (op == DataListFilterComparisonOperator.NotEqual) return $"NOT {empty}";
            if (op == DataListFilterComparisonOperator.Equality || op == NoOperator) return empty;
            // Operators such as ">" have no meaning without a value, so they are rejected.
            throw new ArgumentOutOfRangeException("value", $"Operator \"{op}\" needs a value");
        }

        private static string TextCriteria(string col, string op, string value, Func<object, string> bind)
        {
            // The cast lets any column type be searched as text.
            col = $"CAST({col} AS TEXT)";
            // Only null or "" counts as empty, so a value made of spaces is still searched as
            // text.
            if (string.IsNullOrEmpty(value)) return EmptyCriteria(col, op, true);
            // The case setting is read from the server-wide settings cache on every call.
            bool caseSensitive = ServerGlobalBizSettings.Cache.FilterCaseSensitive;
            string c = caseSensitive ? col : $"lower({col})";
            string like(string pattern)
            {
                var p = bind(pattern);
                // When matching is case-insensitive, both the column and the pattern are lowered,
                // so "ABC" matches a pattern built from "abc".
                return caseSensitive ? $"{col} LIKE {p}" : $"{c} LIKE lower({p})";
            }
            // Backslashes are doubled first so that the ones added before % and _ aren't doubled
            // again; for example, "5%_x" becomes "5\%\_x" and its wildcards match literally.
            var escaped = value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            switch (op)
            {
                case DataListFilterComparisonOperator.StartsWith: return like(escaped + "%");
                case DataListFilterComparisonOperator.EndsWith: return like("%" + escaped);
                case DataListFilterComparisonOperator.Contains: return like("%" + escaped + "%");
                // The IS NULL test keeps rows with no value, which NOT LIKE alone would drop
                // because NULL never satisfies it.
                case DataListFilterComparisonOperator.NotContains: return $"({col} IS NULL OR NOT {like("%" + escaped + "%")})";
                case DataListFilterComparisonOperator.NotEqual:
                    {
                        var p = bind(value);
                        // Rows with no value also count as "not equal" here.
                        return $"({col} IS NULL OR {c} <> {(caseSensitive ? p : $"lower({p})")})";
                    }
                default:
                    {
                        var p = bind(value);
                        // This covers equality and the ordering operators; the value is bound
                        // unescaped because no LIKE is involved.
                        return $"{c} {Compare(op)} {(caseSensitive ? p : $"lower({p})")}";
                    }
            }
        }

        private static string NumberCriteria(string col, string op, string value, Func<object, string> bind)
        {
            if (string.IsNullOrWhiteSpace(value)) return EmptyCriteria(col, op, false);
            // The invariant culture with NumberStyles.Number accepts grouping commas, so "1,234.5"
            // parses as 1234.5.
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
                throw new ArgumentOutOfRangeException("value", $"\"{value}\" is not a number");
            if (op == DataListFilterComparisonOperator.NotEqual)
                return $"({col} IS NULL OR {col} <> {bind(d)})";
            return $"{col} {Compare(op)} {bind(d)}";
        }

        private static string BoolCriteria(string col, string op, string value, Func<object, string> bind)
        {
            if (string.IsNullOrWhiteSpace(value)) return EmptyCriteria(col, op, false);
            // Accepts "true" or "false" in any letter case; "1" or "yes" throws.
            if (!bool.TryParse(value.Trim(), out bool b))
                throw new ArgumentOutOfRangeException("value", $"\"{value}\" is not true or false");
            if (op == DataListFilterComparisonOperator.NotEqual)
                return $"{col} IS DISTINCT FROM {bind(b)}";
            if (op != DataListFilterComparisonOperator.Equality && op != NoOperator)
                throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid for true or false");
            return $"{col} = {bind(b)}";
        }

        private static string TagsCriteria(string col, string op, string value, Func<object, string> bind)
        {
            // The value is split on commas, so "red, blue,red" gives at most two distinct
            // normalised tags.
            var tags = NormalizedTags((value ?? string.Empty).Split(',').ToList());
            if (tags.Length == 0)
            {
                // A column with no tags is either NULL or an empty array.
                var none = $"({col} IS NULL OR cardinality({col}) = 0)";
                if (op == DataListFilterComparisonOperator.NotEqual) return $"NOT {none}";
                if (op == DataListFilterComparisonOperator.Equality || op == NoOperator) return none;
                throw new ArgumentOutOfRangeException("value", $"Operator \"{op}\" needs a value");
            }
            if (op == DataListFilterComparisonOperator.NotEqual)
                return $"NOT ({TagCondition(col, tags, true, bind)})";
            if (op != DataListFilterComparisonOperator.Equality && op != NoOperator)
                throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid for tags");
            // Equality requires the row to hold every given tag, though it may hold others too.
            return TagCondition(col, tags, false, bind);
        }

        private static string TagCondition(string col, string[] tags, bool any, Func<object, string> bind)
        {
            // The doubled braces render as '{}', so a NULL column compares as an empty array; &&
            // tests overlap (any tag) and @> tests containment (all tags). The cast gives the
            // bound array the column's element type.
            return $"COALESCE({col}, '{{}}') {(any ? "&&" : "@>")} {bind(tags)}::varchar(255)[]";
        }

        private static string[] NormalizedTags(List<string> tags)
        {
            // A null list is treated as empty, and Distinct runs after normalising so that tags
            // which normalise alike merge.
            return (tags ?? new List<string>()).Select(TagBiz.NormalizeTag).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToArray();
        }

        private static string DateCriteria(string col, bool dateOnly, string op, string value, DateTimeOffset clientTimeStamp, Func<object, string> bind)
        {
            // An empty date is handled like a number: "=" means NULL, and "!=" means NOT NULL.
            if (string.IsNullOrWhiteSpace(value)) return EmptyCriteria(col, op, false);
            value = value.Trim();
            // A default time stamp means the client sent none, so spans are then reckoned from the
            // server's UTC time.
            var now = clientTimeStamp == default ? DateTimeOffset.UtcNow : clientTimeStamp;
            // A value wrapped in asterisks is a span token; lowering it lets "*ThisWeek*" match.
            if (value.StartsWith("*") && value.EndsWith("*"))
            {
                var token = value.ToLowerInvariant();
                // *past* and *future* ignore the operator and compare against the exact current
                // instant.
                if (token == "*past*") return $"{col} < {bind(now.UtcDateTime)}";
                if (token == "*future*") return $"{col} > {bind(now.UtcDateTime)}";
                var (start, end) = RelativeRange(token, now);
                // The span is half-open: it includes the start and excludes the end.
                var inRange = $"({col} >= {bind(start.UtcDateTime)} AND {col} < {bind(end.UtcDateTime)})";
                if (op == DataListFilterComparisonOperator.NotEqual) return $"({col} IS NULL OR NOT {inRange})";
                if (op != DataListFilterComparisonOperator.Equality && op != NoOperator)
                    throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid with a relative date");
                return inRange;
            }

            // AssumeUniversal makes a value without an offset count as UTC; a value with an offset
            // keeps it.
            if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset d))
                throw new ArgumentOutOfRangeException("value", $"\"{value}\" is not a date");
            // A missing operator becomes equality so that the switch below has a case for it.
            if (op == NoOperator) op = DataListFilterComparisonOperator.Equality;
            if (!dateOnly)
            {
                if (op == DataListFilterComparisonOperator.NotEqual)
                    return $"({col} IS NULL OR {col} <> {bind(d.UtcDateTime)})";
                return $"{col} {Compare(op)} {bind(d.UtcDateTime)}";
            }
            //a date means the whole of that day where the client is
            var dayStart = new DateTimeOffset(d.Date, d.Offset);
            // The day is taken at the offset given with the value, so a date at +02:00 runs from
            // 22:00 UTC on the previous day to 22:00 UTC on that day.
            var dayEnd = dayStart.AddDays(1);
            switch (op)
            {
                case DataListFilterComparisonOperator.Equality:
                    return $"({col} >= {bind(dayStart.UtcDateTime)} AND {col} < {bind(dayEnd.UtcDateTime)})";
                case DataListFilterComparisonOperator.NotEqual:
                    return $"({col} IS NULL OR {col} < {bind(dayStart.UtcDateTime)} OR {col} >= {bind(dayEnd.UtcDateTime)})";
                // "After a day" starts when the next day begins, so the named day itself is
                // excluded.
                case DataListFilterComparisonOperator.GreaterThan: return $"{col} >= {bind(dayEnd.UtcDateTime)}";
                case DataListFilterComparisonOperator.GreaterThanOrEqualTo: return $"{col} >= {bind(dayStart.UtcDateTime)}";
                case DataListFilterComparisonOperator.LessThan: return $"{col} < {bind(dayStart.UtcDateTime)}";
                // "On or before a day" includes the whole of that day, up to the next midnight.
                case DataListFilterComparisonOperator.LessThanOrEqualTo: return $"{col} < {bind(dayEnd.UtcDateTime)}";
                default: throw new ArgumentOutOfRangeException("op", $"Operator \"{op}\" is not valid for a date");
            }
        }

        /// <summary>
        /// Start (inclusive) and end (exclusive) of a relative span, in the client's time zone.
        /// Weeks start on Monday.
        /// </summary>
        internal static (DateTimeOffset start, DateTimeOffset end) RelativeRange(string token, DateTimeOffset now)
        {
            // Midnight of the client's current day, kept at the client's offset.
            var today = new DateTimeOffset(now.Date, now.Offset);
            // Steps back to Monday: Sunday (0) gives (0+6)%7 = 6 days back, and Monday (1) gives
            // 0.
            var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // The first of the month at midnight, in the client's offset.
            var monthStart = new DateTimeOffset(today.Year, today.Month, 1, 0, 0, 0, now.Offset);
            var yearStart = new DateTimeOffset(today.Year, 1, 1, 0, 0, 0, now.Offset);
            switch (token)
            {
                case "*yesterday*": return (today.AddDays(-1), today);
                case "*today*": return (today, today.AddDays(1));
                case "*tomorrow*": return (today.AddDays(1), today.AddDays(2));
                case "*lastweek*": return (weekStart.AddDays(-7), weekStart);
                case "*thisweek*": return (weekStart, weekStart.AddDays(7));
                case "*nextweek*": return (weekStart.AddDays(7), weekStart.AddDays(14));
                case "*lastmonth*": return (monthStart.AddMonths(-1), monthStart);
                case "*thismonth*": return (monthStart, monthStart.AddMonths(1));
                case "*nextmonth*": return (monthStart.AddMonths(1), monthStart.AddMonths(2));
                case "*lastyear*": return (yearStart.AddYears(-1), yearStart);
                case "*thisyear*": return (yearStart, yearStart.AddYears(1));
                case "*nextyear*": return (yearStart.AddYears(1), yearStart.AddYears(2));
                // Runs from the start of the day seven days before today to the end of the day
                // seven days after.
                case "*14daywindow*": return (today.AddDays(-7), today.AddDays(8));
                // The rolling spans start from the exact current instant, not from midnight.
                case "*last7days*": return (now.AddDays(-7), now);
                case "*last30days*": return (now.AddDays(-30), now);
                case "*last90days*": return (now.AddDays(-90), now);
                case "*last12months*": return (now.AddMonths(-12), now);
                // Unknown tokens throw; the token arrives already lowercased.
                default: throw new ArgumentOutOfRangeException("value", $"\"{token}\" is not a known date span");
            }
        }

        //values spliced into SQL text: typed from the caller's values, strings quoted with ' doubled
        private static string Literal(object v)
        {
            // Used when no parameter list is given, and for the tag and KPI helpers.
            switch (v)
            {
                case null: return "NULL";
                // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "true" : "false";
                // The invariant culture keeps "." as the decimal point whatever the server's
                // locale.
                case decimal d: return d.ToString(CultureInfo.InvariantCulture);
                // Written in UTC with microseconds and cast to timestamptz, so the database
                // doesn't read it in its own zone.
                case DateTime dt: return "'" + dt.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'", CultureInfo.InvariantCulture) + "'::timestamptz";
                // Each element goes through the string case, so {"a","b"} becomes ARRAY['a','b'].
                case string[] a: return "ARRAY[" + string.Join(",", a.Select(x => Literal(x))) + "]";
                // Only the types the builders pass are handled (string, bool, decimal, DateTime
                // and string arrays), so an int, for example, throws here.
                default: throw new ArgumentOutOfRangeException("value", $"No literal form for {v.GetType().Name}");
            }
        }
    }
}
