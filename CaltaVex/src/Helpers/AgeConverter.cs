/*
 * WPF value converter that turns a DateTime binding value into a relative-age label, short by
 * default or long when the parameter is "long".
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace CaltaVex.Helpers
{
    /// <summary>
    /// Convert DateTime value to Age based on now.
    /// </summary>
    public class AgeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null and non-DateTime values pass through unchanged.
            if (value == null) return null;
            if (!(value is DateTime)) return value;
            // ToLocalTime leaves Local values as they are and converts Utc and Unspecified ones,
            // so an unspecified time is read as UTC.
            var dateTime = ((DateTime) value).ToLocalTime();

            var now = DateTime.Now;
            var time = now.Subtract(dateTime);
            var isShort = (parameter as string) != "long";
            // Future times show as Now in both formats.
            if (now < dateTime) return "Now";

            return isShort ? GetShort(time) : GetLong(time);
        }

        /// <summary>
        /// Between 1 and 60 seconds gives "0m". For example 90 seconds is 1.5 minutes, which F0
        /// rounds to "2m"; 30 hours gives "1d"; 90 days or more gives "*".
        /// </summary>
        private static string GetShort(TimeSpan span)
        {
            if (span.TotalSeconds <= 1) return "Now";
            if (span.TotalMinutes <= 1) return "0m";
            if (span.TotalMinutes <= 60) return string.Format("{0:F0}m", span.TotalMinutes);
            if (span.TotalHours <= 24) return string.Format("{0:F0}h", span.TotalHours);
            return span.TotalDays < 90 ? string.Format("{0:F0}d", span.TotalDays) : "*";
        }

        /// <summary>
        /// No upper cut-off here: for example 150 seconds gives "2.5 minutes ago" and 100 days
        /// gives "100.0 days ago".
        /// </summary>
        private static string GetLong(TimeSpan span)
        {
            if (span.TotalSeconds <= 1) return "Now";
            if (span.TotalMinutes <= 1) return "A few moments ago";
            if (span.TotalMinutes <= 60) return string.Format("{0:F1} minutes ago", span.TotalMinutes);
            return span.TotalHours <= 24 ? string.Format("{0:F1} hours ago", span.TotalHours) : string.Format("{0:F1} days ago", span.TotalDays);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
