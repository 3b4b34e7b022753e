using System;
using System.ComponentModel;
using System.Net;
using BrideMex.Common;

namespace CaltaVex.Common
{
    public static class ExceptionHelper
    {
        private const string Win32SuccessfulExMsg = "The operation completed successfully";

        /// <summary>
        ///     Check the current exception is comoon, and summarize can be ignored
        ///     this function only use when other exception handle fail
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool CanIgnoreException(Exception ex)
        {
            // Only the innermost exception is judged; for an AggregateException it is the first
            // inner exception after flattening.
            Exception iex = InnerException(ex);
            iex = iex ?? ex;
            // A null input, or an aggregate with no inner exception, counts as ignorable.
            if (iex == null) return true;

            return Win32ExCanIgnore(iex as Win32Exception) || WebExCanIgnore(iex as WebException) ||
                   ArgumentNullCanIgnore(iex as ArgumentNullException);
        }

        private static bool Win32ExCanIgnore(Win32Exception wex)
        {
            // Matches a Win32Exception whose message reads as success, compared after trimming and
            // ignoring case.
            return wex != null && wex.Message.TrimEx().EqualsEx(Win32SuccessfulExMsg, StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool WebExCanIgnore(WebException wex)
        {
            // Every WebException counts as ignorable, whatever its status.
            return wex != null;
        }
        
        /// <summary>
        /// retrieve inner exception from the given one by left continue
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception InnerException(Exception ex)
        {
            // Aggregates go to the flattening overload, whose result is not followed down its own
            // InnerException chain.
            if (ex is AggregateException) {
                return InnerException(ex as AggregateException);
            }
            Exception iex = ex;
            while (iex != null && iex.InnerException != null) {
                iex = iex.InnerException;
            }
            return iex;
        }

        private static Exception InnerException(AggregateException aex)
        {
            if (aex == null) return null;
            AggregateException faex = aex.Flatten();
            return faex.InnerException;
        }

        public static bool ArgumentNullCanIgnore(ArgumentNullException ex)
        {
            // Only ignorable when the stack trace mentions Telerik; a null stack trace is treated
            // as empty.
            return ex != null && ex.StackTrace.OrEmpty().Contains("Telerik");
        }
    }
}
