/*
 * Picks one of two colour names from a parameter shaped like "true|false", based on a bool value.
 * The string "Black" is returned when the value is not a bool or the parameter cannot be split
 * into two parts.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CaltaVex.Helpers
{
    public class BoolColorConverter : IValueConverter
    {
        private const string DefaultColor = "Black";

        public class ColorPair
        {
            public string TrueColor { get; set; }
            public string FalseColor { get; set; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return DefaultColor;

            // For example, "Green|Red" with true gives "Green"; a parameter with no '|' or with
            // two of them gives "Black".
            var colorPair = DeserializeColorPair(parameter as string);
            if (colorPair == null)
                return DefaultColor;

            return (bool) value ? colorPair.TrueColor : colorPair.FalseColor;
        }

        private static ColorPair DeserializeColorPair(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            // The parts are neither trimmed nor checked, so "Green| Red" gives " Red" for false,
            // and "|Red" gives an empty string for true.
            var split = input.Split('|');
            if (split.Length != 2)
                return null;

            return new ColorPair {TrueColor = split[0], FalseColor = split[1]};
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
