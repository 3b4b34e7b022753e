/*
 * Calls the server's client invoice endpoints through the ServiceClient of the shared ContextBase.
 * There is one GET for a site descriptor and two POSTs whose request objects travel as the JSON
 * body with no query string. A null request or an unbuildable URI is handed back through
 * TaskAsyncHelper.FromError as the returned task rather than thrown, so callers meet every failure
 * when they await.
 */
using System;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;

namespace CaltaVex.Repository.Server
{
    public class HttpInvoiceApi
    {
        private const string PathConnectBoosterSite = "/api/ClientInvoice/GetConnectBoosterSite";
        private const string PathGetInvoices = "/api/ClientInvoice/GetInvoices";
        private const string PathFlagInvoice = "/api/ClientInvoice/FlagInvoice";

        private readonly ContextBase _contextBase;

        public HttpInvoiceApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        /// <summary>
        /// Takes no input. The descriptor comes back deserialized as a WebSiteResponse.
        /// </summary>
        public Task<WebSiteResponse> GetConnectBoosterSite()
        {
            var queryUri = PathConnectBoosterSite.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<WebSiteResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<WebSiteResponse>(queryUri.ToString());
        }

        /// <summary>
        /// The whole request is posted as the body, and the response is read as one
        /// PaginationResult page of Invoice items.
        /// </summary>
        public Task<PaginationResult<Invoice>> GetInvoices(GetInvoicesRequest req)
        {
            if (req == null)
                return
                    TaskAsyncHelper.FromError<PaginationResult<Invoice>>(new ArgumentNullException("req"));

            var queryUri = PathGetInvoices.GetQueryUri();
            if (queryUri == null)
                return
                    TaskAsyncHelper.FromError<PaginationResult<Invoice>>(
                        new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<PaginationResult<Invoice>>(queryUri.ToString(), req);
        }

        /// <summary>
        /// The response body is read as a string and then dropped. Callers get a plain Task that
        /// only signals completion or failure.
        /// </summary>
        public Task FlagInvoiceAsync(FlagInvoiceRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));

            var queryUri = PathFlagInvoice.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<String>(queryUri.ToString(), req);
        }
    }
}
