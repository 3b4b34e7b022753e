/*
 * Keeps process-wide menu group and menu item lookups keyed by integer token, filled first from
 * settings saved on disk and then from the server. Initialize loads and applies the saved
 * settings, then asks the server for newer ones with the saved ETag; Refresh asks again with the
 * ETag last applied. A reply with a new ETag is written to disk and applied on the UI thread,
 * which replaces both lookups and has the main window's ShellViewModel rebuild its children.
 * GetMenuGroup and GetMenuItem fall back to the defaults in Constants for tokens missing from the
 * lookups.
 */
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Interface;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository.Server;
using CaltaVex.ViewModels;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace CaltaVex.Repository
{
    public class ClientUiSettingCache
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(ClientUiSettingCache));
        private static readonly IDictionary<int, IMenuInfo> MenuGroupInfos = new Dictionary<int, IMenuInfo>();
        private static readonly IDictionary<int, IMenuInfo> MenuItemInfos = new Dictionary<int, IMenuInfo>();

        /// <summary>
        /// ETag of the settings last applied; both ApplyUiSettings and OnRetrieveSuccess compare
        /// against it to skip unchanged data.
        /// </summary>
        private static string _etag;
        private static string _lang;
        /// <summary>
        /// Resolved once from the current UI culture and reused, so later culture changes are not
        /// picked up.
        /// </summary>
        public static string Lang
        {
            get
            {
                if (_lang != null) return _lang;

                _lang = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
                return _lang;
            }
        }

        public void Initialize()
        {
            var dao = IoC.Get<JsonClientUiSettingsDao>();
            var s = dao.Get();
            ApplyUiSettings(s);
            // With no saved file the request carries a null ETag.
            RetrieveAsync(s == null ? null : s.ETag);
        }

        public void Refresh()
        {
            RetrieveAsync(_etag);
        }

        private static void ApplyUiSettings(IUiSettings uiSettings)
        {
            if(uiSettings == null) return;

            Execute.OnUIThread(() =>
            {
                // The ETag check runs inside the UI-thread callback, so two queued applies of the
                // same settings rebuild the lookups only once.
                if (uiSettings.ETag == _etag) return;
                _etag = uiSettings.ETag;
                MenuGroupInfos.Clear();
                foreach (var mg in uiSettings.MenuGroups.OrEmpty())
                {
                    // Indexer assignment lets a repeated token overwrite the earlier entry instead
                    // of throwing.
                    MenuGroupInfos[mg.Token] = mg.Value;
                }

                MenuItemInfos.Clear();
                foreach (var mi in uiSettings.MenuItems.OrEmpty())
                {
                    MenuItemInfos[mi.Token] = mi.Value;
                }

                // The lookups are updated even when no main window exists yet; only the view
                // refresh is skipped.
                if (Application.Current == null || Application.Current.MainWindow == null)
                    return;

                var model = Application.Current.MainWindow.DataContext as ShellViewModel;
                if (model == null) return;

                model.RefreshChildrenViewModels(false);
            });
        }

        private static void RetrieveAsync(string etag)
        {
            var request = new GetClientUiRequest
            {
                ETag = etag,
                Lang = Lang
            };

            var api = IoC.Get<HttpGeneralApi>();
            api.GetClientUiSettingsAsync(request)
                .Success(res => OnRetrieveSuccess(res))
                .Error(ex => OnRetrieveError(ex));
        }

        private static void OnRetrieveError(Exception ex)
        {
            Log.ErrorByTask("Retrieve UI Settings Error", ex);
        }

        private static void OnRetrieveSuccess(GetClientUiResponse res)
        {
            // A reply whose ETag matches the applied one is neither saved nor applied.
            if (res.ETag == _etag) return;

            var dao = IoC.Get<JsonClientUiSettingsDao>();
            dao.Set(new ClientUiSettings
            {
                ETag = res.ETag,
                MenuItems = res.MenuItems ?? Enumerable.Empty<TokenValuePair<int, MenuGroupItem>>().ToArray(),
                MenuGroups = res.MenuGroups ?? Enumerable.Empty<TokenValuePair<int, MenuGroup>>().ToArray() 
            });

            ApplyUiSettings(res);
        }

        public static IMenuInfo GetMenuGroup(int token)
        {
            IMenuInfo menuGroup;
            // A token stored with a null value counts as missing and falls through to the
            // defaults.
            if (MenuGroupInfos.TryGetValue(token, out menuGroup) && menuGroup != null)
                return menuGroup;

            return Constants.DefaultMenuGroupInfos[token];
        }

        public static IMenuInfo GetMenuItem(int token)
        {
            IMenuInfo menuItem;
            if(MenuItemInfos.TryGetValue(token, out menuItem) && menuItem != null)
                return menuItem;

            return Constants.DefaultMenuItemInfos[token];
        }
    }
}
