using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Models.Server.Tickets;
using ServiceStack;
using ServiceStack.Logging;

namespace CaltaVex.Repository.Server
{
    public class HttpTicketApi
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpTicketApi));
        private const string PathTicketTypes = "/api/ClientTicket/GetTicketTypes";
        private const string PathGetApprovalTickets = "/api/ClientTicket/GetApprovalTickets";
        private const string PathApproveTicket = "/api/ClientTicket/ApproveTicket";
        private const string PathFastTrackTicket = "/api/ClientTicket/FastTrackTicket";
        private const string PathGetTickets = "/api/ClientTicket/GetTickets";
        private const string PathSearchTickets = "/api/ClientTicket/SearchTickets";
        private const string PathGetTicketDetail = "/api/ClientTicket/GetTicketDetail";
        private const string PathCreateTicketWithResponse = "/api/ClientTicket/CreateTicketWithResponse";
        private const string PathCreateTicketNote = "/api/ClientTicket/CreateTicketNote";
        private const string PathCloseTicket = "/api/ClientTicket/CloseTicket";
        private const string PathReopenTicket = "/api/ClientTicket/ReopenTicket";
        private const string PathFlagTicket = "/api/ClientTicket/FlagTicket";
        private const string PathUploadFileToTicket = "/mvc/File/UploadFileToTicket";
        private readonly ContextBase _contextBase;

        public HttpTicketApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        public Task<ICollection<TicketConfigGroup>> GetTicketTypesAsync()
        {
            NameValueCollection nameValueCollection = _contextBase.GetHttpNameValueCollection();
            nameValueCollection.Add("lang", ClientUiSettingCache.Lang);
            Uri queryUri = ServiceStackEx.GetQueryUri(PathTicketTypes, nameValueCollection);
            return queryUri == null
                ? TaskAsyncHelper.FromError<ICollection<TicketConfigGroup>>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.GetAsync<ICollection<TicketConfigGroup>>(queryUri.ToString());
        }

        public Task<PaginationResult<Ticket>> GetApprovalTicketsAsync(GeneralPaginationRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathGetApprovalTickets);
            return queryUri == null
                ? TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<PaginationResult<Ticket>>(queryUri.ToString(), req);
        }

        public Task ApproveTicketAsync(ApproveTicketRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathApproveTicket);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public Task FastTrackTicketAsync(FastTrackTicketRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathFastTrackTicket);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public Task<PaginationResult<Ticket>> GetTicketsAsync(GetTicketsRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathGetTickets);
            return queryUri == null
                ? TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<PaginationResult<Ticket>>(queryUri.ToString(), req);
        }

        public Task<PaginationResult<Ticket>> SearchTicketsAsync(SearchTicketsRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathSearchTickets);
            return queryUri == null
                ? TaskAsyncHelper.FromError<PaginationResult<Ticket>>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<PaginationResult<Ticket>>(queryUri.ToString(), req);
        }

        public Task<Ticket> GetTicketDetailAsync(int ticketId)
        {
            if (ticketId <= 0)
            {
                return TaskAsyncHelper.FromError<Ticket>(new ArgumentOutOfRangeException("ticketId"));
            }

            NameValueCollection nameValueCollection = _contextBase.GetHttpNameValueCollection();
            nameValueCollection.Add("ticketId", ticketId.ToString(CultureInfo.InvariantCulture));
            nameValueCollection.Add("hasHistory", "true");
            Uri queryUri = ServiceStackEx.GetQueryUri(PathGetTicketDetail, nameValueCollection);
            return queryUri == null
                ? TaskAsyncHelper.FromError<Ticket>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.GetAsync<Ticket>(queryUri.ToString());
        }

        public Task<CreateTicketResponse> CreateTicketAsync(CreateTicketRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError<CreateTicketResponse>(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathCreateTicketWithResponse);
            return queryUri == null
                ? TaskAsyncHelper.FromError<CreateTicketResponse>(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<CreateTicketResponse>(queryUri.ToString(), req);
        }

        public void CreateTicketNote(CreateTicketNoteRequest req)
        {
            if (req == null)
            {
                Log.Error("Create ticket note fail. req is null");
                return;
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathCreateTicketNote);
            if (queryUri == null)
            {
                Log.Error("queryUri is null");
                return;
            }

            try
            {
                _contextBase.ServiceClient.Post<string>(queryUri.ToString(), req);
            }
            catch (Exception ex)
            {
                Log.Error("Save ticket note fail.", ex);
                throw;
            }
        }

        public Task CreateTicketNoteAsync(CreateTicketNoteRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathCreateTicketNote);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public Task CloseTicketAsync(CloseTicketRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathCloseTicket);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public Task ReopenTicketAsync(ReopenTicket req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathReopenTicket);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public Task FlagTicketAsync(FlagRequest req)
        {
            if (req == null)
            {
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));
            }

            Uri queryUri = ServiceStackEx.GetQueryUri(PathFlagTicket);
            return queryUri == null
                ? TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"))
                : _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), req);
        }

        public void UploadFileToTicket(FileAttachRequest req, FileInfo file)
        {
            if (req == null || req.Id <= 0) throw new ArgumentOutOfRangeException("req", "Request must not be null, and Id greater than zero");
            if (file == null || !file.Exists) throw new ArgumentOutOfRangeException("file", "File must be exist");

            Uri queryUri = ServiceStackEx.GetQueryUri(PathUploadFileToTicket);
            if (queryUri == null) throw new Exception("queryUri is null");

            _contextBase.ServiceClient.PostFileWithRequest<string>(queryUri.ToString(), file, req, "upload");
        }

        public void UploadFileToTicket(FileAttachRequest req, string fileName, byte[] file)
        {
            if (req == null || req.Id <= 0) throw new ArgumentOutOfRangeException("req", "Request must not be null, and Id greater than zero");
            if (file == null || file.Length == 0) throw new ArgumentOutOfRangeException("file", "File must be exist");
        
            Uri queryUri = ServiceStackEx.GetQueryUri(PathUploadFileToTicket);
            if (queryUri == null) throw new Exception("queryUri is null");

            using (MemoryStream fileStream = new MemoryStream(file))
            {
                _contextBase.ServiceClient.PostFileWithRequest<string>(queryUri.ToString(), fileStream, fileName, req, "upload");    
            }
        }
    }
}
