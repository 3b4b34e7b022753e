using System;

namespace CaltaVex.Common
{
    public static class AssemblyVersion
    {
        public static string BuildString
        {
            get { return LazyBuildString.Value; }
        }
        /// <summary>
        /// The version string is built once on first access and reused.
        /// </summary>
        private static readonly Lazy<string> LazyBuildString = new Lazy<string>(GetBuildString);

        private static string GetBuildString()
        {
            var version = GetAssemblyVersion();

            // Empty string when no version is found.
            if (version == null) return string.Empty;

            return version.ToString();
        }

        private static Version GetAssemblyVersion()
        {
            return GetAssemblyVersion(typeof(AssemblyVersion));
        }

        /// <summary>
        /// Gets the version of the assembly that contains <paramref name="type" />.
        /// </summary>
        /// <returns>The version of the assembly of <paramref name="type" />.</returns>
        public static Version GetAssemblyVersion(this Type type)
        {
            // A null type gives null rather than throwing.
            return type == null ? null : type.Assembly.GetName().Version;
        }

    }
}
