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

    public enum JSDialogType
    {
        Alert,
        Confirm,
        Prompt,
    }

    /// <summary>
    /// A page's alert, confirm or prompt; the handler answers it with OK or Cancel, which the browser passes back to
    /// the page through the answer it gave.
    /// </summary>
    public class JSDialogEventArgs : EventArgs
    {
        private readonly Action<bool, string> _answer;

        public JSDialogEventArgs(JSDialogType dialogType, string messageText, string defaultPromptText, Action<bool, string> answer)
        {
            DialogType = dialogType;
            MessageText = messageText;
            DefaultPromptText = defaultPromptText;
            _answer = answer;
        }

        public JSDialogType DialogType { get; private set; }

        public string MessageText { get; private set; }

        /// <summary>The prompt's initial answer.</summary>
        public string DefaultPromptText { get; private set; }

        public void OK()
        {
            _answer(true, null);
        }

        /// <summary>Accepts a prompt with the text entered.</summary>
        public void OK(string promptText)
        {
            _answer(true, promptText);
        }

        public void Cancel()
        {
            _answer(false, null);
        }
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
