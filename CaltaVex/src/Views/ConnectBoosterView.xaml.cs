/*
 * Hosts an embedded browser and, each time a page finishes loading, runs a script that sets the
 * page body's width to auto.
 */
using System;
using System.Windows;
using System.Windows.Controls;
 

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for ConnectBoosterView.xaml
    /// </summary>
    public partial class ConnectBoosterView : UserControl
    {
        public ConnectBoosterView()
        {
            InitializeComponent();
            EoBrowser.WebView.IsLoadingChanged += WebView_IsLoadingChanged;
        }

        void WebView_IsLoadingChanged(object sender, EventArgs e)
        {
            // This event fires when a load starts and when it ends; only the end runs the script.
            if (EoBrowser.WebView.IsLoading) return;

            EoBrowser.WebView.EvalScript("document.getElementsByTagName('body')[0].style.width='auto';");
        }
    }
}
