/*
 * Keeps the set of standard icon names found in this assembly's compiled WPF resources, and loads
 * icon images by name. Initialize fills IconNames and must be called before IconNames is read, or
 * it stays null; GetIcon does not depend on it. A name's prefix picks the source: "icon-std-"
 * names load from the embedded resource image folder, and "icon-custom-" names load from a
 * Custom/Icons folder under the application base directory. Load failures are logged and become
 * null, so callers check for null rather than catch exceptions.
 */
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace CaltaVex.Common
{
    public class IconResourceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (IconResourceManager));

        private const string IconStandardPrefix = "icon-std-";
        private const string IconCustomPrefix = "icon-custom-";
        private const string FolderCustom = @"Custom/Icons/";
        private const string ExtIcon = ".png";
        private const string ResourcePathIconFormat = @"/BrideMex.Client;component/Image/Standard/{0}.png";
        private const int IconSize = 32;

        /// <summary>
        /// Null until Initialize runs; Initialize then always sets it, to an empty set if reading
        /// resources fails.
        /// </summary>
        private HashSet<string> _iconNames;

        public HashSet<string> IconNames
        {
            get { return _iconNames; }
            private set { _iconNames = value; }
        }

        public void Initialize()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            try {
                // The "<assembly>.g" resource set holds the assembly's compiled WPF resources,
                // keyed by their relative paths.
                var resources = new ResourceManager(currentAssembly.GetName().Name + ".g", currentAssembly);
                ResourceSet rs = resources.GetResourceSet(CultureInfo.CurrentCulture, true, true);
                // Each resource key becomes an icon name through GetIconName, and keys that are
                // not standard icons are dropped. Because the result is a set, two keys that give
                // the same name count once.
                IconNames = rs.Cast<DictionaryEntry>()
                    .Select(dicEntry => GetIconName(dicEntry.Key.ToString()))
                    .Where(name => name != null)
                    .ToHashSet();
            }
            catch (Exception ex) {
                Log.Warn("Get icons list from resources fail.", ex);
                IconNames = new HashSet<string>();
            }
        }

        /// <summary>
        /// Takes the text between the last '/' and the last '.', for example
        /// "image/standard/icon-std-home.png" gives "icon-std-home". It returns null for keys with
        /// no '/', keys whose dot comes before the last slash, and names without the standard
        /// prefix.
        /// </summary>
        private static string GetIconName(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return null;
            var subStart = key.LastIndexOf('/');
            var subEnd = key.LastIndexOf('.');
            var length = key.Length;
            if (!ValidIndex(subStart, length) || !ValidIndex(subEnd, length) || subEnd < subStart) return null;
            var name = key.Substring(subStart + 1, subEnd - subStart - 1);
            if (name.StartsWith(IconStandardPrefix)) return name;
            return null;
        }

        /// <summary>
        /// An index is usable only if it is found (not -1) and is not the last character, so a key
        /// ending in '/' or '.' is rejected.
        /// </summary>
        private static bool ValidIndex(int index, int length)
        {
            return index >= 0 && index + 1 < length;
        }

        private static string GetFileLocation(string name)
        {
            var appDir = AppDomain.CurrentDomain.BaseDirectory;
            // Custom icons are looked up as "<base>/Custom/Icons/<name>.png". A missing file gives
            // null instead of an exception.
            string iconloc = Path.Combine(appDir, FolderCustom, name + ExtIcon);
            return File.Exists(iconloc) ? iconloc : null;
        }

        /// <summary>
        /// Tries the token first, then the default name, so a missing or unknown token still yields
        /// an icon when the default resolves.
        /// </summary>
        public BitmapImage GetIcon(string token, string def)
        {
            return GetIcon(token) ?? GetIcon(def);
        }

        private static BitmapImage GetIcon(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;

            // Lowercasing before the prefix checks makes names like "Icon-Std-Home" match, and the
            // lowercased key is also what gets formatted into the path.
            var key = name.ToLowerInvariant().Trim();

            // from resources, automatically builded from png direcotry (Embedded Resources)
            if (key.StartsWith(IconStandardPrefix)) return GetStandardIcon(key);

            // from local disk
            if (key.StartsWith(IconCustomPrefix)) return GetCustomIcon(key);

            return null;
        }

        private static BitmapImage GetStandardIcon(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Formats a relative pack path into the images compiled into the client assembly, for
            // example "icon-std-home" gives ".../Image/Standard/icon-std-home.png".
            var reference = string.Format(ResourcePathIconFormat, name);
            var uri = new Uri(reference, UriKind.Relative);

            return GetImage(uri);
        }

        public static BitmapImage GetImage(Uri uri)
        {
            if (uri == null) return null;
            try {
                StreamResourceInfo streamInfo = Application.GetResourceStream(uri);
                // A null stream info means the resource was not found, and this gives null like
                // the other misses.
                if (streamInfo == null) return null;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = streamInfo.Stream;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception ex) {
                Log.Warn("Cannot retrieve image from assembly, Icon uri: " + uri, ex);
                return null;
            }
        }

        private static BitmapImage GetCustomIcon(string name)
        {
            string iconLoc = GetFileLocation(name);
            if (iconLoc == null) return null;

            try {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(iconLoc);
                // Custom files are decoded at 32x32 pixels, whatever the size of the file on disk.
                // Standard icons are not resized.
                bitmapImage.DecodePixelHeight = IconSize;
                bitmapImage.DecodePixelWidth = IconSize;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception ex) {
                Log.Warn("Cannot retrieve icon from local custom folder, Icon: " + name, ex);
                return null;
            }
        }
    }
}
