namespace CaltaVex.Helpers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// The ticket age converter.
    /// </summary>
    public class TicketAgeConverter : IValueConverter
    {
        #region Public Methods and Operators

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime binds to no text.
            var ticketDate = value as DateTime?;
            if (ticketDate == null)
            {
                return null;
            }

            // The value is treated as UTC and moved to local time before being compared with local
            // now.
            var localTime = ticketDate.Value.ToLocalTime();
            var now = DateTime.Now;
            var timespan = now.Subtract(localTime);

            if (now < localTime) { return "Now"; }
            
            if (timespan.TotalMinutes <= 1) { return "A few moments ago"; }

            // Minutes are rounded, so a span of 59.6 minutes shows "60 minutes ago".
            if (timespan.TotalMinutes > 1 & timespan.TotalMinutes < 60) { return string.Format("{0:F0} minutes ago", timespan.TotalMinutes); }

            if (timespan.TotalHours >= 1 & timespan.TotalHours < 2) { return "1 hour ago"; }

            // Spans from 1 to 2 hours are caught above, so this covers 2 to 24 hours, e.g. 5.4
            // hours shows "5 hours ago".
            if (timespan.TotalHours > 1 & timespan.TotalHours < 24) { return string.Format("{0:F0} hours ago", timespan.TotalHours); }

            if (timespan.TotalDays >= 1 & timespan.TotalDays < 2) { return string.Format("1 day ago"); }
            
            // Two days and over, rounded, e.g. 2.6 days shows "3 days ago".
            return string.Format("{0:F0} days ago", timespan.TotalDays);
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// </exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
