/*
 * An EO web control that hosts pages inside the app and routes browser events to the rest of it.
 * The constructor wires the control's WebView. Navigation state is mirrored into two bindable bool
 * properties, and requests, downloads and JS dialogs go to shared EoBrowserEx handlers. Popups
 * open in a WebPopupWindow, console output is logged, and a script function named ddOpenTicket
 * lets page script ask the main shell to open a ticket. The WebPageEx attached Url property lets
 * markup set the address and pushes every change into the WebView.
 */
using System;
using System.Windows;
using CaltaVex.Common.Browser;
using CaltaVex.ViewModels;
using BrideMex.Common;
using ServiceStack.Logging;
using EO.WebBrowser;
using EO.WebBrowser.Wpf;
using NewWindowEventArgs = EO.WebBrowser.NewWindowEventArgs;


namespace CaltaVex.Controls
{
    public class WebPage : WebControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebPage));
        
        // Using a DependencyProperty as the backing store for GoForwardEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GoForwardEnabledProperty =
            DependencyProperty.Register("GoForwardEnabled", typeof(bool), typeof(WebPage),
                new FrameworkPropertyMetadata(false){} );

        // Using a DependencyProperty as the backing store for GoBackEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GoBackEnabledProperty =
            DependencyProperty.Register("GoBackEnabled", typeof (bool), typeof (WebPage),
                new FrameworkPropertyMetadata(false) {});

        /// <summary>
        /// Kept in step with the view by value_CanGoForwardChanged; the default false holds until
        /// the first change event.
        /// </summary>
        public bool GoForwardEnabled
        {
            get { return (bool) GetValue(GoForwardEnabledProperty); }
            set { SetValue(GoForwardEnabledProperty, value); }
        }

        public bool GoBackEnabled
        {
            get { return (bool) GetValue(GoBackEnabledProperty); }
            set { SetValue(GoBackEnabledProperty, value); }
        }

        /// <summary>
        /// Raised with the view as sender when the WebView closes, or with this control as sender
        /// when ManualClose is called.
        /// </summary>
        public event EventHandler Closed;

        public WebPage()
        {
            var webView = this.WebView;
            // With no WebView none of the handlers are attached: the two properties stay false,
            // and popups, dialogs and the script function are not handled.
            if (webView == null) return;

            webView.CanGoForwardChanged += value_CanGoForwardChanged;
            webView.CanGoBackChanged += value_CanGoBackChanged;
            webView.NewWindow += value_NewWindow;
            webView.Closed += value_Closed;
            webView.BeforeRequestLoad += EoBrowserEx.View_BeforeRequestLoad;
            webView.BeforeDownload += EoBrowserEx.View_BeforeDownload;
            webView.DownloadCompleted += EoBrowserEx.View_DownloadCompleted;
            webView.JSDialog += value_JSDialog;
            webView.CertificateError += value_CertificateError;
            webView.ConsoleMessage += value_ConsoleMessage;
            // Page script calling ddOpenTicket(id, target) ends up in the two-argument
            // DDOpenTicketHandler below.
            webView.RegisterJSExtensionFunction("ddOpenTicket", DDOpenTicketHandler);
        }

	    private static void value_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
	    {
            // The format indices follow argument order ({0} line number, {1} message, {2} source),
            // so the placeholders appear out of order in the text.
            Log.Debug(string.Format("Browser Console: Source:{2}  [{1}] Line Num: {0}", e.LineNumber, e.Message, e.Source));
	    }

        /// <summary>
        /// Unpacks script arguments defensively: missing or non-string values become null. So
        /// ddOpenTicket() or ddOpenTicket(5) with a number does nothing, because the id is then
        /// null.
        /// </summary>
        private static void DDOpenTicketHandler(object sender, JSExtInvokeArgs e)
        {
            var args = e.Arguments as object[];
            var argsLen = args == null ? 0 : args.Length;
            var id = argsLen > 0 ? args[0] as string : null;
            var target = argsLen > 1 ? args[1] as string : null;
            if (string.IsNullOrWhiteSpace(id)) return;
            DDOpenTicketHandler(id, target);
        }

        /// <summary>
        /// Only positive ids reach the shell. For example "42" navigates to ticket 42, while "0" or
        /// an id that does not convert is logged and dropped. target is used only in that warning.
        /// </summary>
        private static void DDOpenTicketHandler(string id, string target)
        {
            var idValue = id.ToInt32Nullable();
            if (!idValue.HasValue || idValue.Value <= 0)
            {
                Log.Warn(string.Format("Ticket RecId is not valid. Id: {0}, Target: {1}", id, target));
                return;
            }

            var current = Application.Current;
            // Quietly ignored when there is no main window or its DataContext is not a
            // ShellViewModel.
            if (current == null || current.MainWindow == null) return;
            var shellVm = current.MainWindow.DataContext as ShellViewModel;
            if (shellVm == null) return;
            shellVm.NavigateToTicketId(idValue.Value);
        }

	    private static void value_CertificateError(object sender, CertificateErrorEventArgs e)
	    {
	        // Only logs; this handler takes no other action on the event.
	        Log.Warn("Certificate error, the request is not continued.");
	    }

	    private void value_JSDialog(object sender, JSDialogEventArgs e)
	    {
	        // The owning window is handed to the shared dialog code; Window.GetWindow gives null
	        // when the control is not in a window.
	        var window = Window.GetWindow(this);
            EoBrowserEx.View_JSDialog(window, e);
	    }

	    /// <summary>
	    /// Lets the owner raise Closed without the WebView itself closing, with this control as the
	    /// sender.
	    /// </summary>
	    public void ManualClose()
		{
			this.value_Closed(this, new EventArgs());
		}

		private void value_Closed(object sender, EventArgs e)
		{
			// Copied to a local so that a handler removed between the check and the call cannot
			// cause a null invoke.
			var act = this.Closed;
			if (act == null) return;
			Log.Info("Close event");
			act(sender, e);
		}

		/// <summary>
		/// Uses the WebView EO supplies for the popup, or a new one when none is given. It loads
		/// the target URL into it, hosts it in a WebPopupWindow, and sets Accepted to true before
		/// showing the window.
		/// </summary>
		private static void value_NewWindow(object sender, EO.WebBrowser.NewWindowEventArgs e)
        {
            var newWindow = e.WebView;
            if(newWindow == null) newWindow = new EO.WebBrowser.Wpf.WebView { Url = e.TargetUrl };

            newWindow.LoadUrl(e.TargetUrl);

            var popWindow = new WebPopupWindow(newWindow);
            e.Accepted = true;
            popWindow.Show();
        }

        private void value_CanGoForwardChanged(object sender, EventArgs e)
        {
            this.GoForwardEnabled = this.WebView.CanGoForward;
        }

        private void value_CanGoBackChanged(object sender, EventArgs e)
        {
            this.GoBackEnabled = this.WebView.CanGoBack;
        }
    }

    /// <summary>
    /// Attached Url property for WebPage. The setter takes a Uri and stores its string form, the
    /// getter returns that string, and every change is forwarded to the page's WebView.
    /// </summary>
    public static class WebPageEx
    {
        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.RegisterAttached(
                "Url",
                typeof(string),
                typeof(WebPageEx),
                new UIPropertyMetadata(null, UrlPropertyChanged));

        public static string GetUrl(DependencyObject obj)
        {
            return (string)obj.GetValue(UrlProperty);
        }

        public static void SetUrl(DependencyObject obj, Uri value)
        {
            // A null Uri stores null, which the change handler turns into about:blank.
            obj.SetValue(UrlProperty, value == null ? null : value.ToString());
        }

        private static void UrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var page = d as WebPage;
            // Has no effect on any element that is not a WebPage.
            if (page == null) return;

            // Clearing the value navigates to about:blank instead of leaving the old page on
            // screen.
            var newValue = e.NewValue as string ?? "about:blank";
            page.WebView.Url = newValue;
        }
    }
}
