/*
 * Adds back, forward and reload buttons to an embedded browser, and closes its WebView when the
 * view is asked to close.
 */
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for LinkMenuView.xaml
    /// </summary>
    public partial class LinkMenuView : IClose
    {
        /// <summary>
        /// Shared logger that records errors thrown while the WebView closes.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LinkMenuView));

        public LinkMenuView()
        {
            InitializeComponent();
        }

        public void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back and forward are guarded by CanGoBack and CanGoForward, so a click with no
            // history does nothing.
            if (EoBrowser.WebView.CanGoBack) EoBrowser.WebView.GoBack();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            if (EoBrowser.WebView.CanGoForward) EoBrowser.WebView.GoForward();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            EoBrowser.WebView.Reload(EoBrowser.WebView.IsLoading);
        }

        public Task TryCloseAsync(bool? dialogResult = null)
        {
            // Returns at once when the browser or WebView is missing. Errors from Close are logged
            // and swallowed, so callers always get a completed task.
            if (EoBrowser == null || EoBrowser.WebView == null) return Task.CompletedTask;

            try
            {
                EoBrowser.WebView.Close(false);
            }
            catch (System.Exception ex)
            {
                Log.Error("Close EO Browser WebView", ex);
            }
            return Task.CompletedTask;
        }
    }
}
