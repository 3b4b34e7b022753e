/*
 * Turns a priority colour name into a flag icon loaded from the application's packaged
 * Image/Service folder. The name is matched case-insensitively against a fixed set of colours. A
 * null or unrecognised value gets an exclamation icon instead. In design mode the converter
 * returns null, and conversion back is not supported.
 */
namespace CaltaVex.Helpers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Caliburn.Micro;

    /// <summary>
    /// The ticket priority color image converter.
    /// </summary>
    public class TicketPriorityColorImageConverter : IValueConverter
    {   
        /// <summary>
        /// The {0} placeholder receives a file name, which gives an absolute pack URI to a resource
        /// compiled into the application assembly.
        /// </summary>
        private const string Formatstring = "pack://application:,,,/Image/Service/{0}";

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
            // Returning null here skips image loading while the designer renders the view.
            if (Execute.InDesignMode)
            {
                return null;
            }

            // UriSource may be set only between BeginInit and EndInit. Each branch below therefore
            // assigns it before EndInit runs.
            var source = new BitmapImage();
            source.BeginInit();
            // A missing priority shows the same exclamation icon as an unknown colour name.
            if (value == null)
            {
                source.UriSource = new Uri(string.Format(Formatstring, "exclamation.png"));
            }
            else
            {
                // Lower-casing makes "Red", "RED" and "red" all select flag_red.png. The ToLower
                // call uses the current culture.
                switch (value.ToString().ToLower())
                {
                    case "red":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_red.png"));
                            break;
                        }

                    case "orange":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_orange.png"));
                            break;
                        }

                    case "yellow":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_yellow.png"));
                            break;
                        }

                    case "pink":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_pink.png"));
                            break;
                        }

                    case "green":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_green.png"));
                            break;
                        }

                    case "purple":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_purple.png"));
                            break;
                        }

                    case "blue":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_blue.png"));
                            break;
                        }

                    // Lime has no flag of its own and shares the green flag image.
                    case "lime":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_green.png"));
                            break;
                        }

                    // Cyan shares the blue flag image.
                    case "cyan":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_blue.png"));
                            break;
                        }

                    // White is matched here even though TicketPriorityColorConverter has no
                    // "white" case and gives it its black fallback brush.
                    case "white":
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "flag_white.png"));
                            break;
                        }

                    default:
                        {
                            source.UriSource = new Uri(string.Format(Formatstring, "exclamation.png"));
                            break;
                        }
                }
            }

            // EndInit starts the actual load from the pack URI. A name with no matching resource
            // in the assembly would fail at this point rather than earlier.
            source.EndInit();

            return source;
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
            // The binding can only flow from the source value to the image.
            throw new NotImplementedException();
        }

        #endregion
    }
}
