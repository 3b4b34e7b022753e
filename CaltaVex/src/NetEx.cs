/*
 * Static helpers shared across the client for null checks, date and Uri parsing, and logging of
 * task failures. The parsers never throw: dates fall back to the current UTC time and Uris to
 * null. The logging helpers flatten AggregateException trees so that every inner exception is
 * logged on its own entry under one message. UnwrapWebServiceException pulls a WebServiceException
 * out of a failed task's exception when it is the only inner one.
 */
using ServiceStack;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using BrideMex.Common;

namespace CaltaVex
{
    public static class NetEx
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NetEx));

        public static bool AnyNull(params object[] objs)
        {
            return objs.Any(obj => obj == null);
        }

        /// <summary>
        /// True when no argument is non-null, so an empty argument list gives true, while AnyNull
        /// gives false for the same empty list.
        /// </summary>
        public static bool AllNull(params object[] objs)
        {
            return !objs.Any(obj => obj != null);
        }

        public static bool AnyNullOrWhiteSpace(params string[] strs)
        {
            return strs.Any(string.IsNullOrWhiteSpace);
        }

        /// <summary>
        /// A null action does nothing, so optional callbacks such as onParseFail can be invoked
        /// without a check.
        /// </summary>
        public static void Execute(this Action action)
        {
            action?.Invoke();
        }

        /// <summary>
        /// Duplicates collapse under the default ordinal, case-sensitive comparer, so "A" and "a"
        /// both stay in the set.
        /// </summary>
        public static HashSet<string> ToHashSet(this IEnumerable<string> source)
        {
            var result = new HashSet<string>();
            foreach (var item in source)
            {
                result.Add(item);
            }
            return result;
        }

        #region DateTime Parse

        /// <summary>
        /// When parsing fails, the callback runs, if given, and the current UTC time is returned,
        /// so without the callback a caller cannot tell a fallback from a parsed value.
        /// </summary>
        public static DateTime ParseDateTime(this string value, Action onParseFail = null, CultureInfo culture = null)
        {
            var dtn = ParseDateTimeNullable(value, culture);
            if (dtn.HasValue) return dtn.Value;

            onParseFail.Execute();
            return DateTime.UtcNow;
        }

        public static DateTime? ParseDateTimeNullable(this string value, CultureInfo culture = null)
        {
            DateTime dt;

            // The given culture is tried first and the current culture second, so "03/04/2020"
            // with en-GB reads as 3 April even on a machine set to en-US; a null value fails both
            // and gives null.
            if (culture != null)
            {
                if (DateTime.TryParse(value, culture, DateTimeStyles.None, out dt)) return dt;
            }

            if (DateTime.TryParse(value, out dt)) return dt;
            return null;
        }

        #endregion

        #region Uri

        public static Uri ToUri(this string address)
        {
            // Blank input gives null without logging; only text that Uri.TryCreate rejects is
            // logged as an error.
            if (string.IsNullOrWhiteSpace(address)) return null;

            Uri uri;
            // RelativeOrAbsolute accepts text with no scheme as a relative Uri, which
            // ToUriWithPath then rejects.
            if (Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out uri)) return uri;

            Log.Error($"Uri Creation Fail, Uri: {address}");
            return null;
        }

        /// <summary>
        /// Replaces any existing path of the address with the given path; a relative address gives
        /// null.
        /// </summary>
        public static Uri ToUriWithPath(this string address, string path)
        {
            var uri = ToUri(address);
            if (uri == null || !uri.IsAbsoluteUri) return null;

            // UriBuilder copies scheme, host, port, query and fragment, so only the path is
            // swapped.
            var builder = new UriBuilder(uri) {Path = path};
            return builder.Uri;
        }

        public static Uri GetHostUri(this Uri uri)
        {
            if (uri == null) return null;

            // Only scheme and host are copied, so the port falls back to the scheme default and
            // path, query and fragment are dropped: an https address on port 8443 with a path
            // comes back as the bare https host on port 443.
            var builder = new UriBuilder { Scheme = uri.Scheme, Host = uri.Host };
            return builder.Uri;
        }
        #endregion

        #region Exception Handling

        public static void Handle(this ILog log, string message, AggregateException aex)
        {
            if (aex == null) return;

            var flatten = aex.Flatten();
            // The predicate accepts every exception, so Handle never rethrows here.
            flatten.Handle(ex => true);
            if (flatten.InnerExceptions.IsEmpty()) return;

            foreach (var exception in flatten.InnerExceptions)
            {
                log.Error(message, exception);
            }
        }

        public static void ErrorByTask(this ILog log, string message, Exception ex)
        {
            // Task failures arrive wrapped in AggregateException; those go through Handle so each
            // inner exception is logged, and any other exception is logged once.
            var aex = ex as AggregateException;
            if (aex != null)
            {
                log.Handle(message, aex);
            }
            else
                log.Error(message, ex);
        }

        public static WebServiceException UnwrapWebServiceException(this AggregateException aex)
        {
            if (aex == null) return null;

            // Only exactly one inner exception that is a WebServiceException is returned; several
            // inner exceptions, or one of another type, give null.
            if (aex.InnerExceptions != null && aex.InnerExceptions.Count == 1 )
                return aex.InnerExceptions[0] as WebServiceException;

            return null;
        }

        #endregion
    }
}
