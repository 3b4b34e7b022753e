/*
 * Converts a bool to a Visibility. Any non-null parameter inverts the result, and a parameter
 * whose first word is "Hidden" makes the off state Hidden instead of Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CaltaVex.Helpers
{
    public class BoolVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string value is collapsed before the parameter is examined, even in Hidden mode.
            if (value is string)
                return Visibility.Collapsed;

            var useHidden = false;
            var para = parameter as string;
            // A string parameter is parsed; a parameter of any other type is used as it is and
            // never turns on Hidden mode.
            var param = para != null ? ParseParameter(para, out useHidden) : parameter;
            if (useHidden)
            {
                if (!(value is bool))
                    return Visibility.Hidden;

                // In Hidden mode, only the text after the first word inverts: "Hidden" alone
                // leaves true Visible, while "Hidden Invert" makes true Hidden.
                return ((bool) value) ^ (param != null) ? Visibility.Visible : Visibility.Hidden;
            }

            if (!(value is bool))
                return Visibility.Collapsed;

            // The raw parameter is tested here, so any non-null parameter inverts, even
            // whitespace: true with "x" gives Collapsed.
            return ((bool)value) ^ (parameter != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        private static object ParseParameter(string para, out bool useHidden)
        {
            useHidden = false;
            if (string.IsNullOrWhiteSpace(para))
                return null;

            var split = para.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            var numSplit = split.Length;

            if (numSplit <= 0)
                return null;

            // If the first word is not "Hidden" (case is ignored), the whole string is returned
            // and acts as an inverting parameter.
            if (!split[0].Equals("Hidden", StringComparison.InvariantCultureIgnoreCase))
                return para;

            useHidden = true;
            // Any words after the second are ignored.
            if (numSplit != 1)
                return split[1];

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
