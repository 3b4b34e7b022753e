/*
 * Reads and writes the client's settings in the Windows registry, under an application subkey of
 * Software in both the machine hive and the current user's hive. The machine-wide values act as
 * defaults and the per-user values act as overrides. The public properties merge the two sources.
 * HardwareAcceleration and HelpPageShown instead give the machine value priority. The activate
 * key, its modifier, tray behaviour and notification filter are cached in static fields by
 * ReloadCachedSetting, so InitializeConfig must run before those getters are read. The other
 * properties go to the registry on every access.
 */
using System;
using System.Windows.Input;
using CaltaVex.Common;
using CaltaVex.Common.LowLevelHooks;
using CaltaVex.Repository;
using Microsoft.Win32;

namespace CaltaVex {
    public static class Config {
        #region Auxillary
        /// <summary>
        /// The cast accepts any int unchanged, so a stored code that matches no Key member becomes
        /// an undefined Key value rather than null.
        /// </summary>
        private static Key? ConvertToKey(int value)
        {
            return (Key) value;
        }

        private static KeyModifier? ConvertToKeyModifier(int value)
        {
            return (KeyModifier) value;
        }

        /// <summary>
        /// Treats any DWORD of 1 or more as true. For example, 2 gives true, while 0 and -1 give
        /// false.
        /// </summary>
        private static bool? ConvertToBool(int value)
        {
            return value >=1;
        }
        #endregion Auxillary

        #region Registry Access
        /// <summary>
        /// The Software parent is disposed on leaving the using block, but the returned child key
        /// is a separate handle. The caller owns it and must dispose it, as each getter below does
        /// with its own using.
        /// </summary>
        private static RegistryKey LocalMachineReadKey {
            get {
                using (var software = Registry.LocalMachine.OpenSubKeyRead("Software")) {
                    return software.OpenSubKeyRead(AppRegistName);
                }
            }
        }

        /// <summary>
        /// This is the per-user key opened for writing and is used by every Custom* setter. The
        /// caller disposes the returned key.
        /// </summary>
        public static RegistryKey LocalUserWriteKey {
            get {
                using (var software = Registry.CurrentUser.OpenSubKeyWrite("Software")) {
                    return software.OpenSubKeyWrite(AppRegistName);
                }
            }
        }

        /// <summary>
        /// This is the per-user read key that the Custom* getters consult before the machine
        /// defaults.
        /// </summary>
        public static RegistryKey LocalUserReadKey {
            get {
                using (var software = Registry.CurrentUser.OpenSubKeyRead("Software")) {
                    return software.OpenSubKeyRead(AppRegistName);
                }
            }
        }
        #endregion

        #region Instance default properties
        /// <summary>
        /// Empty or whitespace-only values fall back to DefaultBackground, so a blank machine entry
        /// cannot produce an empty background name.
        /// </summary>
        public static string GetDefaultBackground() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetStringValue(KeyBackground);
                return string.IsNullOrWhiteSpace(value) ? DefaultBackground : value;
            }
        }

        /// <summary>
        /// Passes null as the fallback, so LoadActivateKey can tell a missing machine value apart
        /// and apply its own F12 default.
        /// </summary>
        public static Key? GetDefaultActivateKey() {
            using (var subKey = LocalMachineReadKey) {
                return subKey.GetValueEx(KeyActivateKey, default(Key?), value => ConvertToKey(value));
            }
        }

        public static KeyModifier? GetDefaultActivateKeyModifier() {
            using (var subKey = LocalMachineReadKey) {
                return subKey.GetValueEx(KeyActivateKeymodifier, default(KeyModifier?), value => ConvertToKeyModifier(value));
            }
        }

        public static bool? GetDefaultZipToSystemTray() {
            using (var subKey = LocalMachineReadKey) {
                return subKey.GetValueEx(KeyZiptoSystemtray, default(bool?), value => ConvertToBool(value));
            }
        }

        /// <summary>
        /// A missing value collapses to false. HelpPageShown ORs this flag in, so a true machine
        /// value forces the help page to count as shown whatever the user value is.
        /// </summary>
        public static bool GetDefaultDisableHelp() {
            using (var subKey = LocalMachineReadKey) {
                return subKey.GetValueEx<bool?>(KeyDisableHelp, default(bool?), value => ConvertToBool(value)) ??
                    false;
            }
        }

        /// <summary>
        /// Falls back to Constants.TransportAutoDetect and has no per-user counterpart, so
        /// RtmTransport can only be set machine-wide.
        /// </summary>
        public static int GetDefaultRtmTransport() {
            using (var subKey = LocalMachineReadKey) {
                return subKey.GetValueEx(KeyRtmTransport, Constants.TransportAutoDetect, value => value);
            }
        }

        /// <summary>
        /// Only positive values are accepted. For example, a stored 30 returns 30, while 0, -5 or a
        /// missing value return the 60 default.
        /// </summary>
        public static int GetDefaultConfigRefreshRate() {
            using (var subKey = LocalMachineReadKey) {
                const int defaultValue = 60;
                var configValue = subKey.GetIntValue(KeyConfigRefreshRate);
                if (configValue != null && configValue.Value > 0)
                    return configValue.Value;

                return defaultValue;
            }
        }

        /// <summary>
        /// Uses the machine registry text when it is not blank. Otherwise it reads the learning
        /// menu group's name from ClientUiSettingCache.
        /// </summary>
        public static string GetGroupLearningName() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetStringValue(KeyLearningHeader);
                return !string.IsNullOrWhiteSpace(value)
                           ? value
                           : ClientUiSettingCache.GetMenuGroup(Constants.MenuGroupLearning).Name; //fallback to server settings
            }
        }

        /// <summary>
        /// Same fallback pattern as GetGroupLearningName, but it reads the learning-centre menu
        /// item instead of the group.
        /// </summary>
        public static string GetGroupItemLearningCentreName() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetStringValue(KeyLearningName);
                return !string.IsNullOrWhiteSpace(value)
                           ? value
                           : ClientUiSettingCache.GetMenuItem(Constants.MenuItemLearningCentre).Name; //fallback to server settings
            }
        }

        /// <summary>
        /// Checks the stored kind first because the value may be written as text or as a DWORD. Any
        /// other kind, or a missing value, yields null so that the caller can fall through to the
        /// user setting.
        /// </summary>
        public static bool? GetDefaultHardwareAcceleration() {
            using (var subKey = LocalMachineReadKey) {
                switch (subKey.GetValueKindEx(KeyHardwareAcceleration)) {
                    // bool.TryParse accepts "True" or "false" in any letter case. Text such as "1"
                    // or "yes" fails to parse and returns null rather than throwing.
                    case RegistryValueKind.String:
                        var boolValue = subKey.GetStringValue(KeyHardwareAcceleration);
                        bool result;
                        if (bool.TryParse(boolValue, out result))
                            return result;

                        return null;
                    // For a DWORD, the ConvertToBool rule applies, so 1 or more means true.
                    case RegistryValueKind.DWord:
                        return subKey.GetValueEx(KeyHardwareAcceleration, default(bool?), value => ConvertToBool(value));
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only null is replaced by an empty string. A whitespace-only value is returned as stored,
        /// unlike GetDefaultBackground.
        /// </summary>
        public static string GetServiceUrl() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetStringValue(KeyServiceUrl);
                return value ?? string.Empty;
            }
        }

        public static string GetWindowCaption() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetStringValue(KeyWindowCaption);
                return value ?? string.Empty;
            }
        }

        /// <summary>
        /// This is the machine fallback used by DisableResizeScreen when the user has no value. A
        /// missing entry means resizing stays enabled (false).
        /// </summary>
        private static bool GetDisableResizeScreen() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetValueEx(KeyDisableResizeScreen, default(bool?), intval => ConvertToBool(intval));
                return value ?? false;
            }
        }

        /// <summary>
        /// A missing machine value defaults to true, so balloon tips show unless they are switched
        /// off in either hive.
        /// </summary>
        private static bool GetDefaultShowBalloon() {
            using (var subKey = LocalMachineReadKey) {
                var value = subKey.GetValueEx(KeyShowBalloon, default(bool?), intval => ConvertToBool(intval));
                return value ?? true;
            }
        }

        #endregion Instance default properties 

        #region Custom Properties
        /// <summary>
        /// The setter ignores null, so assigning null leaves the stored user value untouched
        /// instead of clearing it.
        /// </summary>
        private static Key? CustomActivateKey {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyActivateKey, default(Key?), value => ConvertToKey(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyActivateKey, (int) value);
                }
            }
        }    

        private static KeyModifier? CustomActivateKeyModifier {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyActivateKeymodifier, default(KeyModifier?), value => ConvertToKeyModifier(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyActivateKeymodifier, (int) value);
                }
            }
        }

        /// <summary>
        /// Unlike the other Custom* setters, this one does not skip null. Null is written as 0,
        /// which replaces any earlier user choice with false.
        /// </summary>
        private static bool? CustomDisableScreenResizing {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyDisableResizeScreen, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                // The ?? binds tighter than ?:, so this evaluates as (value ?? false) ? 1 : 0.
                var intval = value ?? false ? 1 : 0;
                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyDisableResizeScreen, intval);
                }
            }
        }

        private static bool? CustomZipToSystemTray {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyZiptoSystemtray, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyZiptoSystemtray, value.Value ? 1 : 0);
                }
            }
        }

        private static bool? CustomIsSortTimelineAscending {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeySortTimelineAscending, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeySortTimelineAscending, value.Value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Stored as a plain registry string in the user hive. A null assignment is skipped, so the
        /// cookie can be overwritten but not removed through this setter.
        /// </summary>
        private static string CustomAuthCookie {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetStringValue(KeyAuthCookie);
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetStringValue(KeyAuthCookie, value);
                }
            }
        }

        private static bool? CustomShowBalloonTip {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyShowBalloon, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyShowBalloon, value.Value ? 1 : 0);
                }
            }
        }

        private static bool? CustomHelpPageShown {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyHelpPageShown, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyHelpPageShown, value.Value ? 1 : 0);
                }
            }
        }

        private static bool? CustomNotificationShowRead {
            get {
                using (var subKey = LocalUserReadKey) {
                    return subKey.GetValueEx(KeyNotificationShowRead, default(bool?), value => ConvertToBool(value));
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyNotificationShowRead, value.Value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Mirrors GetDefaultHardwareAcceleration on the user key, accepting either a parsable
        /// string or a DWORD. The setter always writes a DWORD.
        /// </summary>
        private static bool? CustomHardwareAcceleration {
            get {
                using (var subKey = LocalUserReadKey) {
                    switch (subKey.GetValueKindEx(KeyHardwareAcceleration)) {
                        case RegistryValueKind.String:
                            var boolValue = subKey.GetStringValue(KeyHardwareAcceleration);
                            bool result;
                            if (bool.TryParse(boolValue, out result))
                                return result;

                            return null;
                        case RegistryValueKind.DWord:
                            return subKey.GetValueEx(KeyHardwareAcceleration, default(bool?), value => ConvertToBool(value));
                        default:
                            return null;
                    }
                }
            }
            set {
                if (value == null)
                    return;

                using (var subKey = LocalUserWriteKey) {
                    subKey.SetIntValue(KeyHardwareAcceleration, value.Value ? 1 : 0);
                }
            }
        }
        #endregion Custom Properties

        #region Cached Values Loading
        /// <summary>
        /// Reads the cached field but writes straight to the registry. A new value is seen by the
        /// getter only after ReloadCachedSetting runs again, and the same applies to ActivateKey
        /// and ZipToSystemTray.
        /// </summary>
        public static KeyModifier ActivateKeyModifier {
            get { return _activateKeyModifier; }
            set { CustomActivateKeyModifier = value; }
        }

        public static Key ActivateKey {
            get { return _activateKey; }
            set { CustomActivateKey = value; }
        }

        public static bool ZipToSystemTray {
            get { return _zipToSystemTray; }
            set { CustomZipToSystemTray = value; }
        }

        /// <summary>
        /// Uses the user value only, and false when it is absent. There is no machine default for
        /// the sort order.
        /// </summary>
        public static bool IsSortTimelineAscending {
            get { return CustomIsSortTimelineAscending ?? false; }
            set { CustomIsSortTimelineAscending = value; }
        }

        public static string AuthCookie {
            get { return CustomAuthCookie; }
            set { CustomAuthCookie = value; }
        }

        /// <summary>
        /// The user's choice wins. Without it, the machine value or true is used.
        /// </summary>
        public static bool ShowBalloonTip {
            get { return CustomShowBalloonTip ?? GetDefaultShowBalloon(); }
            set { CustomShowBalloonTip = value; }
        }

        /// <summary>
        /// The machine value comes first, so a machine entry locks the setting and the user value
        /// written by the setter only matters when the machine has none. If neither exists, the
        /// result is false.
        /// </summary>
        public static bool HardwareAcceleration {
            get { return GetDefaultHardwareAcceleration() ?? CustomHardwareAcceleration ?? false; }
            set { CustomHardwareAcceleration = value; }
        }

        public static bool DisableResizeScreen {
            get { return CustomDisableScreenResizing ?? GetDisableResizeScreen(); }
            set { CustomDisableScreenResizing = value; }
        }

        /// <summary>
        /// True if the machine disables help or the user has recorded that the page was shown.
        /// Setting false cannot override a machine DisableHelp of 1.
        /// </summary>
        public static bool HelpPageShown {
            get { return GetDefaultDisableHelp() || (CustomHelpPageShown ?? false); }
            set { CustomHelpPageShown = value; }
        }

        /// <summary>
        /// Read-only, because no per-user value exists for the transport.
        /// </summary>
        public static int RtmTransport {
            get { return GetDefaultRtmTransport(); }
        }

        /// <summary>
        /// Unlike the other cached properties, the setter updates both the registry and the cache,
        /// so the getter reflects the change immediately.
        /// </summary>
        public static bool NotificationShowRead {
            get { return _notificationShowRead; }
            set {
                CustomNotificationShowRead = value;
                _notificationShowRead = value;
            }
        }

        /// <summary>
        /// Must be called before any cached getter is read. Until then the fields hold their zero
        /// values, not F12 or the tray default.
        /// </summary>
        public static void InitializeConfig() {
            ReloadCachedSetting();
        }

        /// <summary>
        /// Each loader reads the user value first, then the machine default, then a hard-coded
        /// fallback, and stores the result in its static field.
        /// </summary>
        public static void ReloadCachedSetting() {
            LoadActivateKey();
            LoadActivateKeyModifier();
            LoadZipToSystemTray();
            LoadNotificationShowRead();
        }

        /// <summary>
        /// If neither hive has a value, the key falls back to F12.
        /// </summary>
        private static void LoadActivateKey() {
            var value = CustomActivateKey ?? GetDefaultActivateKey();
            _activateKey = value == null ? Key.F12 : value.Value;
        }

        /// <summary>
        /// If neither hive has a value, the modifier falls back to KeyModifier.NoMod.
        /// </summary>
        private static void LoadActivateKeyModifier() {
            var value = CustomActivateKeyModifier ?? GetDefaultActivateKeyModifier();
            _activateKeyModifier = value == null ? KeyModifier.NoMod : value.Value;
        }

        /// <summary>
        /// A missing value in both hives means true, so the window goes to the tray by default.
        /// Only an explicit 0 disables it.
        /// </summary>
        private static void LoadZipToSystemTray() {
            var value = CustomZipToSystemTray ?? GetDefaultZipToSystemTray();
            _zipToSystemTray = value == null || value.Value;
        }

        /// <summary>
        /// There is no machine default for this setting, so a missing user value becomes false.
        /// </summary>
        private static void LoadNotificationShowRead() {
            var value = CustomNotificationShowRead;
            _notificationShowRead = value ?? false;
        }
        #endregion Cached Values Loading

        #region Reg Key Constaints
        /// <summary>
        /// This is the subkey name opened under Software in both hives.
        /// </summary>
        private const string AppRegistName = "BrideMex";

        /// <summary>
        /// These are the value names under that subkey. The same name is used in the machine and
        /// user hives when a setting exists in both.
        /// </summary>
        private const string KeyActivateKey = "ActivateKey";
        private const string KeyActivateKeymodifier = "ActivateKeyModifier";
        private const string KeyConfigRefreshRate = "ConfigRefreshRate";
        private const string KeyZiptoSystemtray = "ZipToSystemTray";
        private const string KeyLearningHeader = "LearningHeader";
        private const string KeyLearningName = "LearningName";
        private const string KeySortTimelineAscending = "IsTimelineSortAscend";
        private const string KeyAuthCookie = "AuthCookie";
        private const string KeyShowBalloon = "ShowBalloonTip";
        private const string KeyHardwareAcceleration = "HardwareAcceleration";
        private const string KeyServiceUrl = "ServiceUrl";
        private const string KeyWindowCaption = "WindowCaption";
        private const string KeyBackground = "Background";
        private const string KeyDisableResizeScreen = "DisableResizeScreen";
        private const string KeyHelpPageShown = "HelpPageShown";
        private const string KeyDisableHelp = "DisableHelp";
        private const string KeyRtmTransport = "RtmTransport";
        private const string KeyNotificationShowRead = "NotificationShowRead";

        private const string DefaultBackground = "White";

        /// <summary>
        /// These are the cached values filled by ReloadCachedSetting and returned by the matching
        /// public getters without touching the registry.
        /// </summary>
        private static KeyModifier _activateKeyModifier;
        private static Key _activateKey;
        private static bool _zipToSystemTray;
        private static bool _notificationShowRead;
        #endregion
    }
}
