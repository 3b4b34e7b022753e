/*
 * Inverts a bool into a Visibility: false shows the element and true hides it. Hiding uses
 * Collapsed by default, or Hidden when the parameter's first word is "Hidden".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CaltaVex.Helpers
{
    public class InverseBoolVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a bool, including null, is always Collapsed, even when the
            // parameter asks for Hidden.
            if (!(value is bool))
                return Visibility.Collapsed;

            var para = parameter as string;
            var useHidden = ParseParameter(para);
            var collapsedOrHidden = (useHidden) ? Visibility.Hidden : Visibility.Collapsed;
            return (!((bool)value)) ? Visibility.Visible : collapsedOrHidden;
        }

        private static bool ParseParameter(string para)
        {
            if (string.IsNullOrWhiteSpace(para))
                return false;

            // Only the first space-separated word is read, and case is ignored, so "hidden extra"
            // still selects Hidden.
            var split = para.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var numSplit = split.Length;

            if (numSplit <= 0)
                return false;

            return split[0].Equals("Hidden", StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
