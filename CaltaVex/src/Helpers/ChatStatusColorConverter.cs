/*
 * Converter that maps an int chat state to a colour string: one colour for available, a shared one
 * for away or do-not-disturb, and a grey for any other state or any non-int value.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace CaltaVex.Helpers
{
    /// <summary>indicates convert color from status.</summary>
    public class ChatStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is int) ? GetStateColor((int) value) : "#828790";
        }

        private static string GetStateColor(int state)
        {
            switch (state)
            {
                case BrideMex.Messaging.ServiceModel.Constants.StateAvailable: return "#FF5dd255";
                case BrideMex.Messaging.ServiceModel.Constants.StateAway: case BrideMex.Messaging.ServiceModel.Constants.StateDoNotDisturb: return "#FFffd200";
                // The same grey as for non-int input, so unknown states and missing values look
                // alike.
                default: return "#828790";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
