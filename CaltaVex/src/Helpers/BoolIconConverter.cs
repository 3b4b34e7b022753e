/*
 * Converter and markup extension that picks an icon character for a bool. The parameter holds the
 * true and false characters separated by '|', and anything unusable falls back to DefaultIconChar.
 * ProvideValue returns the instance itself, so it can be written inline in XAML without a
 * resource.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using BrideMex.Common;


namespace CaltaVex.Helpers
{
    /// <summary>indicates convert color from status.</summary>
    public class BoolIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>The default icon char.</summary>
        public const char DefaultIconChar = (char) 0xF04D;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool values, including null, show the default icon instead of failing.
            if (!(value is bool)) return DefaultIconChar;
            var charPair = Deserialize(parameter as string);
            return (bool)value ? charPair.TrueChar : charPair.FalseChar;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static CharPair Deserialize(string parameter)
        {
            // The parameter is parsed on every Convert call; a blank parameter means both states
            // use the default.
            if (string.IsNullOrWhiteSpace(parameter)) return new CharPair() {TrueChar = DefaultIconChar, FalseChar = DefaultIconChar};

            // Empty segments are dropped, so "|x" leaves one value and both states fall back to
            // the default. Segments after the second are ignored.
            var values = parameter.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            if(values.Length <= 1) return new CharPair() {TrueChar = DefaultIconChar, FalseChar = DefaultIconChar};

            var charPair = new CharPair()
            {
                TrueChar = ParseChar(values[0]),
                FalseChar = ParseChar(values[1])
            };

            return charPair;
        }

        /// <summary>
        /// char.TryParse needs exactly one character, so for example "ab" yields the default.
        /// </summary>
        private static char ParseChar(string value)
        {
            char result;
            return char.TryParse(value, out result) ? result : DefaultIconChar;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        private class CharPair
        {
            public char TrueChar { get; set; }
            public char FalseChar { get; set; }
        }
    }
}
