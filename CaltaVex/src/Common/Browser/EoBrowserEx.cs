using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Controls;
using EO.WebBrowser;

namespace CaltaVex.Common.Browser
{
    /// <summary>
    /// Handlers shared by every EO web view of the app (WebPage, WebPopupWindow and the views that
    /// host one).
    /// </summary>
    public static class EoBrowserEx
    {
        private static readonly ServiceStack.Logging.ILog Log = ServiceStack.Logging.LogManager.GetLogger(typeof(EoBrowserEx));

        /// <summary>
        /// Query key of a page address that must not be left with Back.
        /// </summary>
        private const string NoGoBackQueryKey = "nogoback";

        /// <summary>
        /// The browser does not read the cookies the service clients hold (nor wininet's), so each
        /// request is given the Cookie header the shared cookie container has for its address;
        /// pages of the service then open signed in.
        /// </summary>
        public static void View_BeforeRequestLoad(object sender, BeforeRequestLoadEventArgs e)
        {
            if (e.Request == null || e.Request.Headers == null) return;

            Uri uri;
            if (!Uri.TryCreate(e.Request.Url, UriKind.Absolute, out uri)) return;

            var cookieHeader = IoC.Get<ICache>().Cookies.GetCookieHeader(uri);
            if (string.IsNullOrEmpty(cookieHeader)) return;

            e.Request.Headers.Add("Cookie", cookieHeader);
        }

        /// <summary>
        /// The browser saves the file itself; the start is logged with the page it came from.
        /// </summary>
        public static void View_BeforeDownload(object sender, BeforeDownloadEventArgs e)
        {
            var webView = sender as WebView;
            Log.Info("Download started. Page: " + (webView == null ? string.Empty : webView.Url));
        }

        public static void View_DownloadCompleted(object sender, DownloadEventArgs e)
        {
            var webView = sender as WebView;
            Log.Info("Download completed. Page: " + (webView == null ? string.Empty : webView.Url));
        }

        /// <summary>
        /// A pop-up opened only for a download shows no page of its own, so it is closed through
        /// closeHandle once the download ends; a pop-up showing a page stays open.
        /// </summary>
        public static void View_DownloadCompleted(object sender, DownloadEventArgs e, Action<object> closeHandle)
        {
            View_DownloadCompleted(sender, e);

            var webView = sender as WebView;
            if (webView == null) return;
            if (string.IsNullOrEmpty(webView.Url) || webView.Url == "about:blank") closeHandle(sender);
        }

        /// <summary>
        /// JavaScript dialogs of a page, owned by the window that shows the page: a prompt in the
        /// JSPrompt window, an alert or confirm in a message box.
        /// </summary>
        public static void View_JSDialog(Window owner, JSDialogEventArgs e)
        {
            Log.Info("JavaScript dialog requested. Owner: " + (owner == null ? string.Empty : owner.Title));

            if (e.DialogType == JSDialogType.Prompt)
            {
                var prompt = new JSPrompt { Owner = owner, Message = e.MessageText, Value = e.DefaultPromptText };
                if (prompt.ShowDialog() == true) e.OK(prompt.Value);
                else e.Cancel();
                return;
            }

            if (e.DialogType == JSDialogType.Confirm)
            {
                if (MessageBox.Show(owner, e.MessageText, string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK) e.OK();
                else e.Cancel();
                return;
            }

            MessageBox.Show(owner, e.MessageText);
            e.OK();
        }

        public static void LogFormUrl(string url)
        {
            Log.Debug("Form page request: " + url);
        }

        /// <summary>
        /// True when the address carries the nogoback query key (with or without a value).
        /// </summary>
        public static bool ContainNoGoBackQuery(string url)
        {
            var uri = url.ToUri();
            if (uri == null || !uri.IsAbsoluteUri) return false;

            return uri.Query.TrimStart('?').Split('&')
                .Select(part => part.Split('=')[0])
                .Any(key => string.Equals(Uri.UnescapeDataString(key), NoGoBackQueryKey, StringComparison.OrdinalIgnoreCase));
        }
    }
}
