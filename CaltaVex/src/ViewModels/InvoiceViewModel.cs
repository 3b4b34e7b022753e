/*
 * Shows one invoice in a screen, exposes a link to its PDF, and lets the user flag the invoice for
 * review. Each time the screen is activated, it rebuilds the PDF link from the configured service
 * address. Unless resizing is turned off in config, it also records the main window's state and
 * then maximizes the root view. Flagging first asks the user for a note in a dialog, then sends an
 * asynchronous request. IsBusy and IsFlagged are updated in the request's callbacks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using System.Web;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.General;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class InvoiceViewModel : Screen
    {
        private ChatSessionsIndicator _indicator;
        private Invoice _invoice;
        private Uri _invoiceUrl;
        private bool _isBusy;
        private bool _isFlagged;
        private bool _showFlag;
        private static readonly ILog Log = LogManager.GetLogger(typeof(InvoiceViewModel));

        public InvoiceViewModel()
        {
        }

        public InvoiceViewModel(Invoice invoice)
        {
            _invoice = invoice;
            IsFlagged = false;
            DisplayName = $"Invoice {Invoice.InvoiceNumber}";
        }

        /// <summary>
        /// Resolved from the IoC container on first access and cached in the field after that.
        /// </summary>
        public ChatSessionsIndicator Indicator { get { return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>()); } }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Set on every activation and cleared on deactivation, so the link always uses the
            // current config.
            InvoiceUrl = GetInvoiceUrl();

            if (Config.DisableResizeScreen) return Task.CompletedTask;

            // Published before the root view is maximized, so the event carries the window state
            // from before the change.
            PublishWindowState();
            AppBootstrapper.ChangeRootViewStatus(WindowState.Maximized);
            return Task.CompletedTask;
        }

        private static void PublishWindowState()
        {
            var events = IoC.Get<IEventAggregator>();
            events.PublishOnUIThreadAsync(new SetupOriginWindowState { OriginalState = Application.Current.MainWindow.WindowState });
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            InvoiceUrl = null;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public Invoice Invoice
        {
            get { return _invoice; }
            set
            {
                _invoice = value;
                NotifyOfPropertyChange(() => Invoice);
                // IsOverdue depends on Invoice, so bindings to it are told to refresh when the
                // invoice is replaced.
                NotifyOfPropertyChange(() => IsOverdue);
            }
        }

        public bool IsOverdue
        {
            // Compares against local time. A due date from earlier today already counts as
            // overdue.
            get { return Invoice.DueDate < DateTime.Now; }
        }

        public UserConfig UserConfig
        {
            get
            {
                // Looked up on every get rather than cached.
                var serverConfig = IoC.Get<ServerConfig>();
                return serverConfig.UserConfig;
            }
        }

        public Uri InvoiceUrl
        {
            get { return _invoiceUrl; }
            set
            {
                _invoiceUrl = value;
                NotifyOfPropertyChange(() => InvoiceUrl);
            }
        }

        public Uri GetInvoiceUrl()
        {
            var serviceUri = Config.GetServiceUrl().ToUri();
            // The configured service URL is logged, and the PDF link stays null, when it cannot be
            // turned into a Uri.
            if (serviceUri == null)
            {
                Log.Error("ServiceUri is not valid URI: " + Config.GetServiceUrl());
                return null;
            }
            var builder = new UriBuilder
            {
                Host = serviceUri.Host,
                Scheme = serviceUri.Scheme,
                Port = serviceUri.Port,
                Path = "/Handlers/InvoicePDF.ashx",
                Query = string.Format("id={0}", HttpUtility.UrlEncode(_invoice.InvoiceNumber))
            };
            return builder.Uri;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool IsFlagged
        {
            get { return _isFlagged; }
            set
            {
                _isFlagged = value;
                NotifyOfPropertyChange(() => IsFlagged);
            }
        }

        public bool ShowFlag
        {
            get { return _showFlag; }
            set
            {
                _showFlag = value;
                NotifyOfPropertyChange(() => ShowFlag);
            }
        }

        public void FlagInvoice()
        {
            // An invoice that is already flagged cannot be flagged again.
            if (IsFlagged)
                return;
            var note = new NoteViewModel(string.Format("Flag invoice {0} for review", Invoice.InvoiceNumber), "Why do you want to flag this invoice for review?")
            {
                Parent = this,
                HelpText = "This will create an activity for your account manager to review this invoice. Your text will be added as a note to this activity."
            };
            // A null dialog result is treated as a cancel, the same as false.
            if (!(AppBootstrapper.WindowManager.ShowDialog(note) ?? false))
                return;

            // Cleared again in both the success and error callbacks.
            IsBusy = true;
            var client = IoC.Get<HttpInvoiceApi>();
            var request = new FlagInvoiceRequest
            {
                InvoiceNum = Invoice.InvoiceNumber,
                EntityId = Invoice.Id.ToString(CultureInfo.InvariantCulture),
                Note = note.GetNote(),
            };
            // Returns without waiting; the outcome is handled only through the callbacks.
            client.FlagInvoiceAsync(request)
                .Success(FlagInvoiceSuccess)
                .Error(FlagInvoiceError);
        }

        private void FlagInvoiceSuccess()
        {
            IsBusy = false;
            // IsFlagged is set only here, so after a failure the user can flag again.
            IsFlagged = true;
        }

        private void FlagInvoiceError(Exception ex)
        {
            IsBusy = false;
            Log.ErrorByTask("Flag invoice fail.", ex);
        }
    }
}
