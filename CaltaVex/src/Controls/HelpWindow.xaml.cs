/*
 * Code-behind for a help window that shows a page in an embedded EO web view, with refresh, back,
 * forward and close buttons. The constructor makes sure a WebView exists and subscribes to its
 * loading state, so the progress indicator is visible only while a page loads. SetupUrl then
 * points the view at a page. Closing unsubscribes, closes the view and then the window, and a
 * left-button press on the tab area drags the window.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace CaltaVex.Controls
{
	public partial class HelpWindow
	{
		public HelpWindow()
		{
			this.InitializeComponent();

			this.Title = Config.GetWindowCaption();
			this.TxtCaption.Text = Config.GetWindowCaption() + " Help Page";
			this.Icon = AppBootstrapper.Icon;

            // Reuses a WebView created by the markup if there is one, otherwise creates one, so
            // the handlers below have a view to work on.
            EoBrowser.WebView = EoBrowser.WebView ?? new EO.WebBrowser.Wpf.WebView();

		    this.EoBrowser.WebView.IsLoadingChanged += OnLoadingChanged;
		    // Starts visible because no loading-changed event has arrived yet.
		    this.LoadingProgress.Visibility = Visibility.Visible;
		}

		private void OnLoadingChanged(object sender, EventArgs e)
		{
			this.LoadingProgress.Visibility = EoBrowser.WebView.IsLoading ? Visibility.Visible : Visibility.Hidden;
		}

		public void SetupUrl(Uri url)
		{
			if (url == null) return;
            EoBrowser.WebView.Url = url.ToString();
		}

		private void OnRefresh_Click(object sender, RoutedEventArgs e)
		{
			EoBrowser.WebView.Reload(false);
		}

		/// <summary>
		/// A double click reloads with true, while a single click passes false; the flag goes
		/// straight to the EO Reload call.
		/// </summary>
		private void OnRefresh_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			EoBrowser.WebView.Reload(true);
		}

		private void OnGoForward_Click(object sender, RoutedEventArgs e)
		{
		    if (EoBrowser.WebView.CanGoForward) EoBrowser.WebView.GoForward();
		}

		private void OnGoBack_Click(object sender, RoutedEventArgs e)
		{
		    if (EoBrowser.WebView.CanGoBack) EoBrowser.WebView.GoBack();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
            // Unsubscribed first so no loading-change callback reaches this window while its view
            // is closing.
            EoBrowser.WebView.IsLoadingChanged -= OnLoadingChanged;
            EoBrowser.WebView.Close(false);

			this.Close();
		}

		private void TabMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left) this.DragMove();
		}
	}
}
