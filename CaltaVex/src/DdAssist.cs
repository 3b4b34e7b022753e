using System.Text.RegularExpressions;


namespace CaltaVex
{
    /// <summary>Class defined the assistance helper code.</summary>
    public static class DdAssist
    {
        /// <summary>Prefix domain url in form handle regex pattern.</summary>
        private const string FormRegexPattern = @"^https:\/\/[^\/]+\.bridemex.com\/forms\/";

        /// <summary>Prefix domain url in form redirect handle regex pattern.</summary>
        private const string FormRedirectRegexPattern = @"^https:\/\/[^\/]+\.bridemex.com\/forms\/[^\/]+redirect";

        /// <summary>The regex syntax to match form url.</summary>
        public static Regex FormRegex = new Regex(FormRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>The regex syntax to match form redirect url.</summary>
        public static Regex FormRedirectRegex = new Regex(FormRedirectRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled); 

        /// <summary>The assist query header of DdForm when request submit to server.</summary>
        public const string HeaderDdFormQuery = "DdFormQuery";
    }
}
