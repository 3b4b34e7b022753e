/*
 * Shows a ticket form in an embedded browser, with a progress indicator while pages load, and adds
 * a query header from the view model to matching outgoing requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CaltaVex.Common.Browser;
using CaltaVex.Models;
using EO.WebBrowser;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for NewTicketFormView.xaml
    /// </summary>
    public partial class NewTicketFormView : UserControl
    {
        public NewTicketFormView()
        {
            InitializeComponent();

            EoBrowser.WebView.BeforeRequestLoad += OnBeforeRequestLoad;
            EoBrowser.WebView.IsLoadingChanged += OnIsLoadingChanged;
        }

        private void OnIsLoadingChanged(object sender, EventArgs e)
        {
            // Hidden rather than collapsed, so the indicator keeps its layout space between loads.
            LoadingProgress.Visibility = EoBrowser.WebView.IsLoading ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnBeforeRequestLoad(object sender, BeforeRequestLoadEventArgs e)
        {
            // Once the view model and the request headers are present, every request URL is
            // logged. Only URLs that match DdAssist.FormRedirectRegex get the DdFormQuery header,
            // and only when the view model returns a non-empty query.
            var m = this.DataContext != null ? this.DataContext as IFormQuery : null;
            if (m == null || e.Request == null || e.Request.Headers == null) return;

            EoBrowserEx.LogFormUrl(e.Request.Url);

            if (!DdAssist.FormRedirectRegex.IsMatch(e.Request.Url)) return;

            var query = m.GetFormQuery();

            if (string.IsNullOrEmpty(query)) return;

            e.Request.Headers.Add("DdFormQuery", query);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
