using System;
using System.Collections.Generic;
using System.IO;
using CaltaVex.Models;
using CaltaVex.Models.Interface;
using CaltaVex.Repository;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// ClientUiSettingCache fills its menu maps only inside ApplyUiSettings' UI-thread callback,
    /// which reads Application.Current (WPF), and asks the server through the Config URL, so
    /// Initialize/Refresh do not run here; the label fallback and the DAO's file do.
    /// The DAO's folder is Environment.SpecialFolder.ApplicationData (%APPDATA% on Windows,
    /// $XDG_CONFIG_HOME on Linux), so the tests point that variable at a temporary folder.
    /// </summary>
    [Collection("Program")]
    public class UiSettingsTests
    {
        private static void WithAppData(Action<string> test)
        {
            string root = Path.Combine(Path.GetTempPath(), "caltavex-uisettings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            try
            {
                test(root);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void MenuLabelsFallBackToTheBuiltInNamesWithoutServerSettings()
        {
            Assert.Equal("View tickets", ClientUiSettingCache.GetMenuItem(Constants.MenuItemTickets).Name);
            Assert.Equal("icon-std-alarm-bell", ClientUiSettingCache.GetMenuItem(Constants.MenuItemNotifications).Icon);
            Assert.Equal("Learning", ClientUiSettingCache.GetMenuGroup(Constants.MenuGroupLearning).Name);
            Assert.Throws<KeyNotFoundException>(() => ClientUiSettingCache.GetMenuItem(10));
        }

        [Fact]
        public void UiSettingsRoundTripThroughTheJsonFileInTheAppDataFolder()
        {
            WithAppData(root =>
            {
                var dao = new JsonClientUiSettingsDao();
                Assert.Null(dao.Get());

                dao.Set(new ClientUiSettings
                {
                    ETag = "\"v2\"",
                    MenuGroups = new[] { new TokenValuePair<int, MenuGroup>(Constants.MenuGroupLearning, new MenuGroup { Name = "Academy", Icon = "icon-a" }) },
                    MenuItems = new[] { new TokenValuePair<int, MenuGroupItem>(Constants.MenuItemTickets, new MenuGroupItem { GroupId = 0, Name = "My jobs", Icon = "icon-j" }) }
                });

                string file = Path.Combine(root, Constants.FolderNameAppData, "clientUiSettings.json");
                Assert.True(File.Exists(file));
                ClientUiSettings read = dao.Get();
                Assert.Equal("\"v2\"", read.ETag);
                Assert.Equal(Constants.MenuGroupLearning, read.MenuGroups[0].Token);
                Assert.Equal("Academy", read.MenuGroups[0].Value.Name);
                Assert.Equal(Constants.MenuItemTickets, read.MenuItems[0].Token);
                Assert.Equal("My jobs", read.MenuItems[0].Value.Name);
                Assert.Equal("icon-j", read.MenuItems[0].Value.Icon);

                File.WriteAllText(file, "{ not json");
                Assert.Null(dao.Get());
            });
        }

        [Fact]
        public void AnUnusableSettingsFolderOrFileIsOnlyLogged()
        {
            WithAppData(root =>
            {
                var dao = new JsonClientUiSettingsDao();
                var settings = new ClientUiSettings { ETag = "e" };

                // The settings folder cannot be created: a file holds its name.
                string folder = Path.Combine(root, Constants.FolderNameAppData);
                File.WriteAllText(folder, "x");
                dao.Set(settings);
                Assert.Null(dao.Get());
                Assert.Equal("x", File.ReadAllText(folder));

                // The folder exists but the settings file cannot be written.
                File.Delete(folder);
                Directory.CreateDirectory(Path.Combine(folder, "clientUiSettings.json"));
                dao.Set(settings);
                Assert.Null(dao.Get());
            });
        }
    }
}
