using System;
using System.Text;

namespace AyaNova.Util
{
    internal static class ExceptionUtil
    {
        /// <summary>
        /// The message of the exception and of every inner exception, one per line.
        /// </summary>
        internal static string ExtractAllExceptionMessages(this Exception ex)
        {
            var sb = new StringBuilder();
            while (ex != null)
            {
                if (sb.Length > 0) sb.AppendLine();
                sb.Append(ex.Message);
                ex = ex.InnerException;
            }
            return sb.ToString();
        }
    }
}
