using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using CaltaVex.Common.LowLevelHooks;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// The settings dialog: edits the per-user settings (restore hotkey and its modifiers,
    /// minimise to tray, balloon tip, hardware acceleration, window resizing). Values are read
    /// from Config when the dialog opens and written back only by Save.
    /// </summary>
    public class SettingsViewModel : Screen
    {
        private Key _activateKey;
        private KeyModifier _activateKeyModifier;
        private bool _zipToSystemTray;
        private bool _showBalloonTip;
        private bool _hardwareAcceleration;
        private bool _disableResizeScreen;

        public SettingsViewModel()
        {
            DisplayName = "Settings";
            _activateKey = Config.ActivateKey;
            _activateKeyModifier = Config.ActivateKeyModifier;
            _zipToSystemTray = Config.ZipToSystemTray;
            _showBalloonTip = Config.ShowBalloonTip;
            _hardwareAcceleration = Config.HardwareAcceleration;
            _disableResizeScreen = Config.DisableResizeScreen;
        }

        public IEnumerable<Key> Keys
        {
            get { return Enum.GetValues(typeof(Key)).Cast<Key>().Distinct(); }
        }

        public Key ActivateKey
        {
            get { return _activateKey; }
            set
            {
                _activateKey = value;
                NotifyOfPropertyChange(() => ActivateKey);
            }
        }

        public KeyModifier ActivateKeyModifier
        {
            get { return _activateKeyModifier; }
            set
            {
                _activateKeyModifier = value;
                NotifyOfPropertyChange(() => ActivateKeyModifier);
                NotifyOfPropertyChange(() => ModifierAlt);
                NotifyOfPropertyChange(() => ModifierCtrl);
                NotifyOfPropertyChange(() => ModifierShift);
                NotifyOfPropertyChange(() => ModifierWin);
            }
        }

        // The modifier is a flag set; each box adds or removes one flag.
        public bool ModifierAlt
        {
            get { return ActivateKeyModifier.HasFlag(KeyModifier.Alt); }
            set { SetModifier(KeyModifier.Alt, value); }
        }

        public bool ModifierCtrl
        {
            get { return ActivateKeyModifier.HasFlag(KeyModifier.Ctrl); }
            set { SetModifier(KeyModifier.Ctrl, value); }
        }

        public bool ModifierShift
        {
            get { return ActivateKeyModifier.HasFlag(KeyModifier.Shift); }
            set { SetModifier(KeyModifier.Shift, value); }
        }

        public bool ModifierWin
        {
            get { return ActivateKeyModifier.HasFlag(KeyModifier.Win); }
            set { SetModifier(KeyModifier.Win, value); }
        }

        private void SetModifier(KeyModifier flag, bool on)
        {
            ActivateKeyModifier = on ? ActivateKeyModifier | flag : ActivateKeyModifier & ~flag;
        }

        public bool ZipToSystemTray
        {
            get { return _zipToSystemTray; }
            set
            {
                _zipToSystemTray = value;
                NotifyOfPropertyChange(() => ZipToSystemTray);
            }
        }

        public bool ShowBalloonTip
        {
            get { return _showBalloonTip; }
            set
            {
                _showBalloonTip = value;
                NotifyOfPropertyChange(() => ShowBalloonTip);
            }
        }

        public bool HardwareAcceleration
        {
            get { return _hardwareAcceleration; }
            set
            {
                _hardwareAcceleration = value;
                NotifyOfPropertyChange(() => HardwareAcceleration);
            }
        }

        public bool DisableResizeScreen
        {
            get { return _disableResizeScreen; }
            set
            {
                _disableResizeScreen = value;
                NotifyOfPropertyChange(() => DisableResizeScreen);
            }
        }

        /// <summary>
        /// Writes the values to the per-user registry and reloads the cached ones (key, modifier,
        /// tray), whose setters only write the registry. A machine-wide hardware acceleration
        /// value still wins over the one saved here.
        /// </summary>
        public void Save()
        {
            Config.ActivateKey = ActivateKey;
            Config.ActivateKeyModifier = ActivateKeyModifier;
            Config.ZipToSystemTray = ZipToSystemTray;
            Config.ShowBalloonTip = ShowBalloonTip;
            Config.HardwareAcceleration = HardwareAcceleration;
            Config.DisableResizeScreen = DisableResizeScreen;
            Config.ReloadCachedSetting();

            TryCloseAsync(true);
        }
    }
}
