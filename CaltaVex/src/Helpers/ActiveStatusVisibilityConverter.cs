/*
 * Shows an element when the bound value is a boxed int and collapses it for anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CaltaVex.Helpers
{
    public class ActiveStatusVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the type is checked: 0 or a negative int is still Visible, while null or a
            // numeric string is Collapsed.
            if (!(value is int))
                return System.Windows.Visibility.Collapsed;

            return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
