using System;
using System.Globalization;

namespace BrideMex.Common
{
    public static class StringEx
    {
        /// <summary>The whole text as a number, or null when it is null, blank or not a 32-bit integer.</summary>
        public static int? ToInt32Nullable(this string value)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return null;
        }

        /// <summary>Trimmed and lower-cased; null stays null.</summary>
        public static string TrimToLowerInvariant(this string value)
        {
            return value == null ? null : value.Trim().ToLowerInvariant();
        }

        /// <summary>Trimmed; null stays null.</summary>
        public static string TrimEx(this string value)
        {
            return value == null ? null : value.Trim();
        }

        /// <summary>The text, or an empty string for null.</summary>
        public static string OrEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>Whether both are equal, ignoring case unless told otherwise; two nulls are equal.</summary>
        public static bool EqualsEx(this string value, string other, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            return string.Equals(value, other, comparison);
        }

        /// <summary>Whether the text starts with the prefix, ignoring case unless told otherwise; false when either is null.</summary>
        public static bool StartsWithEx(this string value, string prefix, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            return value != null && prefix != null && value.StartsWith(prefix, comparison);
        }
    }
}
