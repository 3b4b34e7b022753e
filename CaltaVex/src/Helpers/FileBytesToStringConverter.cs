/*
 * Converts a byte count held as a boxed long into a readable size with 1024-based units, and
 * returns null for any other value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CaltaVex.Helpers
{
    public class FileBytesToStringConverter : IValueConverter
    {
        public static String FormatBytes(long bytes)
        {
            string[] Suffix = { "GB", "MB", "KB", "Bytes" };
            // Starts at 1024 cubed and divides by 1024 each pass, so the largest unit that fits is
            // used: 1536 gives "1.5 KB" and 1073741824 gives "1 GB".
            long multiplier = (long)Math.Pow(1024, Suffix.Length - 1);
            foreach (string suffix in Suffix)
            {
                if (bytes >= multiplier)
                    return String.Format("{0:##.##} {1}", decimal.Divide(bytes, multiplier), suffix);
                multiplier /= 1024;
            }

            // Only counts below 1 reach this line, so zero and negative counts both give "0
            // Bytes".
            return "0 Bytes";
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed int does not unbox to long?, so it also leads to null.
            var bytes = value as long?;
            if (bytes == null)
                return null;

            return FormatBytes(bytes.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
