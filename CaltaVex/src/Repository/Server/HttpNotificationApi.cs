/*
 * Reads and marks the client's notifications through the ServiceClient of the shared ContextBase.
 * All three calls are POSTs: the first two send a caller-built request as the JSON body, and the
 * third sends an empty string. A null request or an unbuildable URI is returned through
 * TaskAsyncHelper.FromError as the task instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;

namespace CaltaVex.Repository.Server
{
    public class HttpNotificationApi
    {
        private const string PathGetNotifications = "/api/ClientNotifications/GetScrollList";
        private const string PathNotificationRead = "/api/ClientNotifications/Read";
        private const string PathNotificationReadAll = "/api/ClientNotifications/ReadAll";

        private readonly ContextBase _contextBase;

        public HttpNotificationApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        /// <summary>
        /// The request is posted as the body. What it selects for the scroll list depends on the
        /// ClientNotifications fields and the server.
        /// </summary>
        public Task<ClientNotificationsResponse> GetNotificationsAsync(ClientNotifications req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError<ClientNotificationsResponse>(new ArgumentNullException("req"));

            var queryUri = PathGetNotifications.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<ClientNotificationsResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<ClientNotificationsResponse>(queryUri.ToString(), req);
        }

        /// <summary>
        /// Marks one notification as read. Which one is set by the posted request, and the reply is
        /// returned typed as NotificationReadResponse.
        /// </summary>
        public Task<NotificationReadResponse> ReadNotificationAsync(NotificationReadRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError<NotificationReadResponse>(new ArgumentNullException("req"));

            var queryUri = PathNotificationRead.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<NotificationReadResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<NotificationReadResponse>(queryUri.ToString(), req);
        }

        /// <summary>
        /// Takes no input, so an empty string is posted as the body. The string response is
        /// discarded, leaving a Task that only signals completion or failure.
        /// </summary>
        public Task ReadAllNotificationsAsync()
        {
            var queryUri = PathNotificationReadAll.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<string>(queryUri.ToString(), string.Empty);
        }
    }
}
