using System;
using System.Globalization;

namespace AyaNova.Util
{
    internal static class StringUtil
    {
        /// <summary>
        /// Type name without its namespace (and without an enclosing type):
        /// "AyaNova.Biz.AyaType" gives "AyaType".
        /// </summary>
        internal static string TrimTypeName(this string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return typeName;
            int i = typeName.LastIndexOfAny(new[] { '.', '+' });
            return i < 0 ? typeName : typeName.Substring(i + 1);
        }

        /// <summary>
        /// Text between the first startTag and the next endTag after it (tags not included);
        /// empty if either is missing.
        /// </summary>
        internal static string Extract(string s, string startTag, string endTag)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            int start = s.IndexOf(startTag, StringComparison.Ordinal);
            if (start < 0) return string.Empty;
            start += startTag.Length;
            int end = s.IndexOf(endTag, start, StringComparison.Ordinal);
            if (end < 0) return string.Empty;
            return s.Substring(start, end - start);
        }

        /// <summary>
        /// The string cut to at most maxLength characters.
        /// </summary>
        internal static string MaxLength(string s, int maxLength)
        {
            if (s == null || s.Length <= maxLength) return s;
            return s.Substring(0, maxLength);
        }

        /// <summary>
        /// Replaces only the last occurrence of find.
        /// </summary>
        internal static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            int i = source.LastIndexOf(find, StringComparison.Ordinal);
            if (i < 0) return source;
            return source.Remove(i, find.Length).Insert(i, replace);
        }

        /// <summary>
        /// A copy name for a unique name column: "Name - 2", shortening the original so the
        /// result fits in maxLength.
        /// </summary>
        internal static string UniqueNameBuilder(string oldName, long copyNumber, int maxLength)
        {
            string suffix = " - " + copyNumber.ToString(CultureInfo.InvariantCulture);
            oldName ??= string.Empty;
            if (oldName.Length + suffix.Length > maxLength)
                oldName = oldName.Substring(0, Math.Max(0, maxLength - suffix.Length));
            return oldName + suffix;
        }

        /// <summary>
        /// string.Format as an extension: "{0} of {1}".FormatWith(a, b).
        /// </summary>
        internal static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
