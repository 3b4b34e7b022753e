/*
 * Window that hosts a browser popup around a given EO WebView, or a new one if none is passed. The
 * constructor builds the markup, sets caption and icon, then attaches handlers. The title follows
 * the page title, URL changes bring the window forward, and nested popups open another
 * WebPopupWindow. Requests and downloads go to shared EoBrowserEx handlers. Closing the window
 * closes the view, and the view's Closed event detaches the handlers and closes the window if it
 * is still loaded.
 */
using System;
using System.Windows;
using CaltaVex.Common.Browser;
using BrideMex.Common;
using System.ComponentModel;


namespace CaltaVex.Controls
{
    public partial class WebPopupWindow
    {
        public WebPopupWindow(EO.WebBrowser.WebView webView)
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because popWindow and eoBrowser are created by the
            // markup.
            this.InitializeWindow();
            this.InitializeBrowser(webView);
        }

        private void InitializeWindow()
        {
            this.popWindow.Title = Config.GetWindowCaption();
            this.popWindow.Icon = AppBootstrapper.Icon;
        }

        private void InitializeBrowser(EO.WebBrowser.WebView webView)
        {
            eoBrowser.WebView = webView ?? new EO.WebBrowser.Wpf.WebView();

            AttachEvent(eoBrowser.WebView);
        }

        private void AttachEvent(EO.WebBrowser.WebView webView)
        {
            webView.Closed += WebView_Closed;
            webView.NewWindow += WebView_NewWindow;
            webView.UrlChanged += WebView_UrlChanged;
            webView.TitleChanged += webView_TitleChanged;

            webView.BeforeRequestLoad += EoBrowserEx.View_BeforeRequestLoad;
            webView.BeforeDownload += EoBrowserEx.View_BeforeDownload;
            webView.DownloadCompleted += webView_DownloadCompleted;
        }

        /// <summary>
        /// Wraps the shared download handler so it is given WebViewCloseHandle as a way to close
        /// this view.
        /// </summary>
        private static void webView_DownloadCompleted(object sender, EO.WebBrowser.DownloadEventArgs e)
        {
            EoBrowserEx.View_DownloadCompleted(sender, e, WebViewCloseHandle);
        }

        /// <summary>
        /// Closes only when the sender is a WebView; any other sender is ignored.
        /// </summary>
        private static void WebViewCloseHandle(object sender)
        {
            var webView = sender as EO.WebBrowser.WebView;
            if (webView != null) webView.Close(false);
        }

        void webView_TitleChanged(object sender, EventArgs e)
        {
            // The caption is the app caption, then " - ", then the current page title.
            popWindow.Title = Config.GetWindowCaption() + " - " + eoBrowser.WebView.Title;
        }

        /// <summary>
        /// Removes exactly the handlers AttachEvent adds, including the download wrapper rather
        /// than the shared handler.
        /// </summary>
        private void DetachEvent(EO.WebBrowser.WebView webView)
        {
            webView.Closed -= WebView_Closed;
            webView.NewWindow -= WebView_NewWindow;
            webView.UrlChanged -= WebView_UrlChanged;
            webView.TitleChanged -= webView_TitleChanged;

            webView.BeforeRequestLoad -= EoBrowserEx.View_BeforeRequestLoad;
            webView.BeforeDownload -= EoBrowserEx.View_BeforeDownload;
            webView.DownloadCompleted -= webView_DownloadCompleted;
        }

        private void WebView_UrlChanged(object sender, EventArgs e)
        {
            // Brings the popup to the foreground each time its page address changes.
            this.popWindow.Activate();
        }

        /// <summary>
        /// Same popup logic as in WebPage, except LoadUrl is not called: a view created here gets
        /// the target only through its Url.
        /// </summary>
        private static void WebView_NewWindow(object sender, EO.WebBrowser.NewWindowEventArgs e)
        {
            var newWindow = e.WebView;
            if (newWindow == null) newWindow = new EO.WebBrowser.Wpf.WebView { Url = e.TargetUrl };

            var popWindow = new WebPopupWindow(newWindow);
            e.Accepted = true;
            popWindow.Show();
        }

        /// <summary>
        /// Detaching first stops further events reaching a window that is going away; the IsLoaded
        /// check skips Close for a window that is not loaded.
        /// </summary>
        private void WebView_Closed(object sender, EventArgs e)
        {
            DetachEvent(eoBrowser.WebView);
            if (popWindow.IsLoaded) this.Close();
        }

        /// <summary>
        /// Closing the window always closes its hosted view as well.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            eoBrowser.WebView.Close(false);
        }
    }
}
