// Stand-in for EO.WebBrowser (not served here): the WebView members the program calls. There is no
// browser engine behind it (a renderer is not rebuilt): it keeps the state the program reads (Url,
// the back/forward history, IsLoading) and raises the change events the program listens to when
// that state changes. What only an engine could know (the page title, NewWindow, requests,
// downloads, JS dialogs, certificate and console messages) is declared and never raised.
using System;
using System.Collections.Generic;

namespace EO.WebBrowser
{
    public class WebView
    {
        private readonly List<string> _history = new List<string>();
        private readonly Dictionary<string, EventHandler<JSExtInvokeArgs>> _jsExtensionFunctions =
            new Dictionary<string, EventHandler<JSExtInvokeArgs>>();
        private int _historyIndex = -1;
        private bool _isClosed;

        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler Closed;
        public event EventHandler<BeforeRequestLoadEventArgs> BeforeRequestLoad;
        public event EventHandler<BeforeDownloadEventArgs> BeforeDownload;
        public event EventHandler<DownloadEventArgs> DownloadCompleted;
        public event EventHandler<JSDialogEventArgs> JSDialog;
        public event EventHandler<CertificateErrorEventArgs> CertificateError;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler CanGoForwardChanged;
        public event EventHandler CanGoBackChanged;
        public event EventHandler UrlChanged;
        public event EventHandler TitleChanged;
        public event EventHandler IsLoadingChanged;

        /// <summary>
        /// Setting it navigates, as LoadUrl does.
        /// </summary>
        public string Url
        {
            get { return _historyIndex < 0 ? null : _history[_historyIndex]; }
            set { LoadUrl(value); }
        }

        /// <summary>
        /// No page is rendered, so the title is the address of the current entry.
        /// </summary>
        public string Title { get; private set; }

        public bool CanGoBack
        {
            get { return _historyIndex > 0; }
        }

        public bool CanGoForward
        {
            get { return _historyIndex < _history.Count - 1; }
        }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Adds the address after the current history entry (dropping the forward entries) and
        /// shows it.
        /// </summary>
        public void LoadUrl(string url)
        {
            Show(_historyIndex + 1, true, url);
        }

        public void GoBack()
        {
            if (CanGoBack) Show(_historyIndex - 1, false, null);
        }

        public void GoForward()
        {
            if (CanGoForward) Show(_historyIndex + 1, false, null);
        }

        /// <summary>
        /// With nothing cached, a reload is one load of the current entry either way.
        /// </summary>
        public void Reload(bool ignoreCache)
        {
            SetIsLoading(true);
            SetIsLoading(false);
        }

        /// <summary>
        /// Ends the view and raises Closed once; a later call does nothing. Closed is raised for
        /// either flag value, as WebPopupWindow.Window_Closing (which calls Close(false)) expects;
        /// there is no page here for the flag to act on.
        /// </summary>
        public void Close(bool fireEvent)
        {
            if (_isClosed) return;
            _isClosed = true;
            EventHandler handler = Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// No script runs here, so there is no result.
        /// </summary>
        public object EvalScript(string script)
        {
            return null;
        }

        /// <summary>
        /// Keeps the handler under its name; only a page's script would call it.
        /// </summary>
        public void RegisterJSExtensionFunction(string name, EventHandler<JSExtInvokeArgs> handler)
        {
            _jsExtensionFunctions[name] = handler;
        }

        /// <summary>
        /// Shows the history entry at index; for a new entry (LoadUrl) the entries from index on are
        /// first replaced by newUrl.
        /// </summary>
        private void Show(int index, bool newEntry, string newUrl)
        {
            bool couldGoBack = CanGoBack;
            bool couldGoForward = CanGoForward;
            string oldUrl = Url;

            SetIsLoading(true);
            if (newEntry)
            {
                _history.RemoveRange(index, _history.Count - index);
                _history.Add(newUrl);
            }
            _historyIndex = index;

            if (Url != oldUrl) Raise(UrlChanged);
            if (CanGoBack != couldGoBack) Raise(CanGoBackChanged);
            if (CanGoForward != couldGoForward) Raise(CanGoForwardChanged);

            SetIsLoading(false);
        }

        private void SetIsLoading(bool value)
        {
            if (IsLoading == value) return;
            IsLoading = value;
            Raise(IsLoadingChanged);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
