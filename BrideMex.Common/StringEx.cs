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
    }
}
