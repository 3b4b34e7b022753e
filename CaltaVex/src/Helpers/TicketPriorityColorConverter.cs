namespace CaltaVex.Helpers
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// The ticket priority color converter.
    /// </summary>
    internal class TicketPriorityColorConverter : IValueConverter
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
            // A null priority is drawn in black, the same as an unknown name.
            if (value == null)
            {
                return new SolidColorBrush(Colors.Black);
            }

            // Matching ignores case, so "Red" and "RED" both give the red brush.
            switch (value.ToString().ToLower())
            {
                case "red":
                    {
                        return new SolidColorBrush(Color.FromRgb(255, 0, 40));
                    }

                case "orange":
                    {
                        return new SolidColorBrush(Color.FromRgb(255, 155, 23));
                    }

                case "yellow":
                    {
                        return new SolidColorBrush(Color.FromRgb(255, 196, 72));
                    }

                case "green":
                    {
                        // Green and lime are two different dark greens.
                        return new SolidColorBrush(Color.FromRgb(3, 64, 1));
                    }

                case "purple":
                    {
                        return new SolidColorBrush(Color.FromRgb(193, 0, 255));
                    }

                case "pink":
                    {
                        return new SolidColorBrush(Color.FromRgb(255, 135, 154));
                    }

                case "blue":
                    {
                        return new SolidColorBrush(Color.FromRgb(71, 183, 255));
                    }

                case "lime":
                    {
                        return new SolidColorBrush(Color.FromRgb(5, 127, 2));
                    }

                case "cyan":
                    {
                        // Cyan uses the same brush as blue.
                        return new SolidColorBrush(Color.FromRgb(71, 183, 255));
                    }

                default:
                    {
                        // Any other name, including "white", falls back to black.
                        return new SolidColorBrush(Colors.Black);
                    }
            }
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
