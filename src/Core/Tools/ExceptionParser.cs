/*
 * Flattens an exception and up to four levels of inner exceptions into two strings. The messages
 * come back as the return value and the stack traces through the out parameter.
 */
using System;
using System.Text;

namespace BrivaTec.Core.Tools
{
    public static class ExceptionParser
    {
        /// <summary>
        /// ex must be non-null. A null stack trace, as on an exception that was never thrown, adds
        /// nothing. For example, an exception wrapping one inner gives its message, a line break,
        /// then "inner:" and the inner message.
        /// </summary>
        public static string ParseException(Exception ex, out string trace)
        {
            StringBuilder sbTrace = new StringBuilder();
            StringBuilder sb = new StringBuilder();

            sb.Append(ex.Message);
            // Only the top message is followed by a line break. Inner messages are appended
            // directly after their prefixes, and the traces get no separators at all.
            sb.AppendLine();

            sbTrace.Append(ex.StackTrace);

            // Each deeper level is added only when every level above it exists. A fifth or deeper
            // inner exception is ignored.
            if (ex.InnerException != null)
            {
                sb.AppendFormat("inner:{0}",ex.InnerException.Message);
                sbTrace.AppendFormat("inner:{0}", ex.InnerException.StackTrace);
            }
            if (ex.InnerException != null && ex.InnerException.InnerException != null)
            {
                sb.AppendFormat("inner.inner:{0}", ex.InnerException.InnerException.Message);
                sbTrace.AppendFormat("inner.inner:{0}", ex.InnerException.InnerException.StackTrace);
            }
            if (ex.InnerException != null && ex.InnerException.InnerException != null
                && ex.InnerException.InnerException.InnerException != null)
            {
                sb.AppendFormat("inner.inner.inner:{0}", ex.InnerException.InnerException.InnerException.Message);
                sbTrace.AppendFormat("inner.inner.inner:{0}", ex.InnerException.InnerException.InnerException.StackTrace);
            }
            if (ex.InnerException != null && ex.InnerException.InnerException != null
                && ex.InnerException.InnerException.InnerException != null
                && ex.InnerException.InnerException.InnerException.InnerException != null)
            {
                sb.AppendFormat("inner.inner.inner.inner:{0}", ex.InnerException.InnerException.InnerException.InnerException.Message);
                sbTrace.AppendFormat("inner.inner.inner.inner:{0}", ex.InnerException.InnerException.InnerException.InnerException.StackTrace);
            }
            trace = sbTrace.ToString();
            return sb.ToString();
        }
    }
}
