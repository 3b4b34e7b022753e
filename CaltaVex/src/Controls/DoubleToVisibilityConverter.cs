/*
 * Maps a double to Collapsed when it is exactly zero and to Visible otherwise; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CaltaVex.Controls
{
    public class DoubleToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed double, so null, a boxed int or any other type
            // throws here.
            var doubleValue = (double) value;

            if (doubleValue == 0)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
