// Stand-in for EO.WebBrowser.Wpf (not served here): WebControl, the WPF control that holds a WebView.
// It starts with a view of its own, since Controls/WebPage and the views that host it use WebView
// straight after construction; the program may replace it (HelpWindow, WebPopupWindow). Nothing is
// drawn: there is no browser engine.
using System.Windows.Controls;

namespace EO.WebBrowser.Wpf
{
    public class WebControl : Control
    {
        public WebControl()
        {
            WebView = new WebView();
        }

        public EO.WebBrowser.WebView WebView { get; set; }
    }
}
