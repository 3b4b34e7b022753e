/*
 * Builds the address of a new-ticket web form when the screen activates and exposes it through a
 * bindable Url property. The query from the ticket configuration is extended with machine details
 * and an optional summary, then combined with the service address. GetFormQuery hands that same
 * extended query back after activation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.Tickets;

namespace CaltaVex.ViewModels
{
    public class NewTicketFormViewModel : Screen, IFormQuery
    {
        private readonly TicketConfig _ticketConfig;
        private ChatSessionsIndicator _indicator;
        private string _url;
        private string _query;

        public NewTicketFormViewModel() 
            : this(null)
        {
        }

        public NewTicketFormViewModel(TicketConfig ticketConfig)
        {
            // A null config falls back to TicketConfig.Default, so the other members read
            // _ticketConfig without checking it.
            _ticketConfig = ticketConfig ?? TicketConfig.Default;
            DisplayName = _ticketConfig.DisplayName;
        }
        
        public ChatSessionsIndicator Indicator
        {
            // Resolved from the IoC container on first read, then cached.
            get { return _indicator ?? (_indicator = IoC.Get<ChatSessionsIndicator>()); }
        }

        private string GetBrideMexUrl(string path, string query)
        {
            var url = Config.GetServiceUrl().ToUri();
            const string about = "about:blank";
            // Without a service address, path or query, the form shows a blank page.
            if (url==null || NetEx.AnyNullOrWhiteSpace(path, query))
                return about;

            // Stored before the address is built, so GetFormQuery returns exactly the query the
            // page receives.
            _query = AdditionalQuery(query);

            var uri = new UriBuilder(url) {Path = path, Query = _query}.Uri;

            return uri.ToString();
        }

        private string AdditionalQuery(string query)
        {
            var formVariables = System.Web.HttpUtility.ParseQueryString(query);
            if (formVariables == null)
                return query;

            // Add keeps any existing value, so a query already carrying MachineName ends up with
            // two such pairs.
            formVariables.Add("MachineName", Environment.MachineName);
            formVariables.Add("IP", Common.Net.MachineIp.IpAddress);

            if (!string.IsNullOrWhiteSpace(_ticketConfig.SummaryTemplate))
                formVariables.Add("Summary", _ticketConfig.SummaryTemplate);

            return formVariables.ToString();
        }
        
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                NotifyOfPropertyChange(() => Url);
            }
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            if (_ticketConfig == null)
            {
                Url = "about:blank";
                return Task.CompletedTask;
            }

            // Recomputed on every activation, which also refreshes _query.
            Url = GetBrideMexUrl(_ticketConfig.FormUrlPath, _ticketConfig.FormUrlQuery);
            
            return base.OnActivatedAsync(cancellationToken);
        }

        public string GetFormQuery()
        {
            // _query is set only by GetBrideMexUrl, so this returns null until the screen has been
            // activated with a usable service address, path and query.
            return _query;
        }
    }
}
