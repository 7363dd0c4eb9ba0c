using System;
using System.Text;

namespace BasicUtils
{
    public static class ExceptionProcessing
    {
        /// <summary>
        /// The exception's message followed by the messages of its inner exceptions, since EF wraps
        /// the database's own message two levels down. Null gives an empty text.
        /// </summary>
        public static string ExtractMessage(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (sb.Length > 0) sb.Append(" ");
                sb.Append(e.Message);
            }

            return sb.ToString();
        }
    }
}
