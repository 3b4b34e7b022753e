namespace CaltaVex.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// The null visibility converter.
    /// </summary>
    public class NullVisibilityConverter : IValueConverter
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
            // A string parameter can start with "Hidden" to choose Hidden instead of Collapsed for
            // the invisible state.
            var useHidden = false;
            var constParameter = parameter as string;
            var finalParameter = constParameter != null ? ParseParameter(constParameter, ref useHidden) : parameter;

            // After ParseParameter, a bare "Hidden" yields a null final parameter, so the result
            // is not inverted.
            if (useHidden)
            {
                // Visible for a legal value, inverted when a parameter is given
                return (LegalValue(value)) ^ (finalParameter != null) ? Visibility.Visible : Visibility.Hidden;
            }

            // Visible for a legal value, inverted when a parameter is given
            return (LegalValue(value)) ^ (parameter != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        private static bool LegalValue(object value)
        {
            if (value == null)
            {
                return false;
            }

            var constStringValue = value as string;
            if (constStringValue != null)
            {
                return LegalStringValue(constStringValue);
            }

            var constEnumValue = value as IEnumerable<object>;
            // Any value that is neither a string nor an IEnumerable<object> counts as legal; a
            // non-empty sequence is legal too.
            return constEnumValue == null || LegalIEnumerableValue(constEnumValue);
        }

        private static bool LegalStringValue(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private static bool LegalIEnumerableValue(IEnumerable<object> collection)
        {
            return collection.Any();
        }

        private static object ParseParameter(string para, ref bool useHidden)
        {
            useHidden = false;

            if (string.IsNullOrWhiteSpace(para))
            {
                return null;
            }

            var paraArray = para.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            var length = paraArray.Length;
            if (length <= 0)
            {
                return null;
            }

            // Parameters not starting with "Hidden" are returned whole, e.g. "Invert me" stays
            // "Invert me".
            if (!paraArray[0].Equals("Hidden", StringComparison.InvariantCultureIgnoreCase))
            {
                return para;
            }

            useHidden = true;
            if (length == 1)
            {
                return null;
            }
            
            // "Hidden x" returns "x" with useHidden set, so the caller hides with inversion.
            return paraArray[1];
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
