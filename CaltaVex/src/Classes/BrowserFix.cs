/*
 * Keeps this executable's browser emulation registry value in line with the installed Internet
 * Explorer major version, so its WebBrowser controls render in that mode. BrowserCheck compares
 * the installed version with the value read under HKEY_LOCAL_MACHINE and writes a new value under
 * HKEY_CURRENT_USER when they differ or nothing can be read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Forms;
using BrideMex.Common;
using CaltaVex.Common;
using Microsoft.Win32;
using mshtml;
using ServiceStack.Logging;
using Application = System.Windows.Application;

namespace CaltaVex.Classes
{
    internal static class BrowserFix
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BrowserFix));

        internal const string FeatureBrowserEmulation = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        internal const string AppDebugName = "BrideMex.Client.vshost.exe";
        private static string _appName;
        /// <summary>
        /// The executing module's file name, used as the value name under the emulation key and
        /// cached after the first read.
        /// </summary>
        internal static string AppName
        {
            get
            {
                return _appName ?? (_appName = Assembly.GetExecutingAssembly().ManifestModule.Name);
            }
        }

        internal static void BrowserCheck()
        {
            var majorVersion = BrowserMajorVersion();
            var emulatedVersion = BrowserEmulationCheck();
            // For example, with IE 11 installed and 10000 stored, the check gives 10, which
            // differs, so 11000 is written; -1 means no value could be read.
            if (emulatedVersion == -1 || emulatedVersion != majorVersion)
            {
                SetBrowserEmulation(majorVersion);
            }
        }

        internal static int BrowserEmulationCheck()
        {
            int? appVersion;
            using (var openRegKey = Registry.LocalMachine.OpenSubKeyRead(FeatureBrowserEmulation))
            {
                if (openRegKey == null) return -1;
                appVersion = openRegKey.GetIntValue(AppName);
            }
            if (!appVersion.HasValue) return -1;
            const int warpToMajor = 1000;
            // Integer division keeps only the major part, so 11001 becomes 11.
            appVersion = appVersion.Value / warpToMajor;
            return appVersion.Value;
        }

        internal static int BrowserMajorVersion()
        {
            try
            {
                // Reads the file version of iexplore.exe under ProgramFiles; when that file is
                // missing, the version reported by a Windows Forms WebBrowser control is used
                // instead.
                var versionInfo =
                    FileVersionInfo.GetVersionInfo(Path.Combine(
                        Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles").OrEmpty(), "Internet Explorer"),
                        "iexplore.exe"));

                return versionInfo.FileMajorPart;
            }
            catch (FileNotFoundException)
            {
                using (var wb = new System.Windows.Forms.WebBrowser())
                    return wb.Version.Major;
            }
        }

        internal static void SetBrowserEmulation(int majorVersion)
        {
            const int warpToMajor = 1000;
            // The major version times 1000, so 11 becomes 11000, the form that
            // BrowserEmulationCheck reads back.
            var version = majorVersion * warpToMajor;
            SetBrowserEmulationValue(Registry.CurrentUser, AppName, version);
        }

        private static void SetBrowserEmulationValue(RegistryKey root, string appName, int level)
        {
            if (root == null)
                return;

            try
            {
                // Opens the key, or creates it when absent; failures are logged as warnings and
                // not rethrown.
                using (var keypath = root.CreateSubKey(FeatureBrowserEmulation,
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (keypath == null) return;
                    keypath.SetValue(appName, level);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Set browser emulation value fail.", ex);
            }
        }

        internal static void ConnectBoosterCssAdjust(object sender)
        {
            var wbSender = sender as System.Windows.Controls.WebBrowser;
            if (wbSender == null) return;
            
        
            var doc = wbSender.Document as HTMLDocument;
            if (doc == null) return;

            // Only reached for a WPF WebBrowser whose document is an mshtml HTMLDocument.
            doc.body.style.width = "Auto";
        }
    }
}
