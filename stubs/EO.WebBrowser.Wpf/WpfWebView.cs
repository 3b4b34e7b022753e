// Stand-in for EO.WebBrowser.Wpf (not served here): the WPF WebView, which the program creates and
// hands on as an EO.WebBrowser.WebView.
namespace EO.WebBrowser.Wpf
{
    public class WebView : EO.WebBrowser.WebView
    {
    }
}
