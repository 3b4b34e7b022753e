// Stand-in for EO.WebBrowser (not served here): the event argument types and Request of the WebView
// events the program handles, with the members it reads. Only a browser engine would raise them.
using System;
using System.Collections.Specialized;

namespace EO.WebBrowser
{
    public class NewWindowEventArgs : EventArgs
    {
        public NewWindowEventArgs(WebView webView, string targetUrl)
        {
            WebView = webView;
            TargetUrl = targetUrl;
        }

        public WebView WebView { get; private set; }

        public string TargetUrl { get; private set; }

        public bool Accepted { get; set; }
    }

    public class Request
    {
        private readonly NameValueCollection _headers = new NameValueCollection();

        public Request(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public NameValueCollection Headers
        {
            get { return _headers; }
        }
    }

    public class BeforeRequestLoadEventArgs : EventArgs
    {
        public BeforeRequestLoadEventArgs(Request request)
        {
            Request = request;
        }

        public Request Request { get; private set; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message, string source, int lineNumber)
        {
            Message = message;
            Source = source;
            LineNumber = lineNumber;
        }

        public string Message { get; private set; }

        public string Source { get; private set; }

        public int LineNumber { get; private set; }
    }

    public class JSExtInvokeArgs : EventArgs
    {
        public JSExtInvokeArgs(object[] arguments)
        {
            Arguments = arguments;
        }

        public object[] Arguments { get; private set; }
    }

    public class JSDialogEventArgs : EventArgs
    {
    }

    public class CertificateErrorEventArgs : EventArgs
    {
    }

    public class BeforeDownloadEventArgs : EventArgs
    {
    }

    public class DownloadEventArgs : EventArgs
    {
    }
}
