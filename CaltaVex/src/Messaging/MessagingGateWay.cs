/*
 * Extension methods on a ServiceStack IServiceClient for three messaging calls: a state update
 * posted by the request DTO alone, a chat-room lookup posted to a full URL, and a channel-state
 * GET. Each method checks its arguments first. When an argument is null, the method does not
 * throw. It passes an ArgumentNullException to TaskAsyncHelper.FromError and returns that task.
 */
using System;
using System.Threading.Tasks;
using BrideMex.Common;
using BrideMex.Messaging.ServiceModel;
using CaltaVex.Messaging;
using Newtonsoft.Json;
using ServiceStack;
using Task = System.Threading.Tasks.Task;


namespace CaltaVex.Messaging
{
    public static class MessagingGateWay
    {
        /// <summary>
        /// Relative paths that ToUriWithPath joins onto Config.GetServiceUrl(). The state update
        /// has no path here and leaves the route to the client and its request DTO.
        /// </summary>
        private const string DdGetChatRoomPath = "/api/Messaging/GetChatRoom";
        private const string ChannelStatePath = "/api/Messaging/ChannelState";

        public static Task<UpdateUserStateResponse> UpdateStateAsync(this IServiceClient client, UpdateUserState req)
        {
            if (client == null)
                return TaskAsyncHelper.FromError<UpdateUserStateResponse>(new ArgumentNullException("client"));
            if (req == null)
                return TaskAsyncHelper.FromError<UpdateUserStateResponse>(new ArgumentNullException("req"));

            return client.PostAsync(req);
        }

        public static Task<GetChatRoomResponse> GetChatRoomAsync(this IServiceClient client, GetChatRoom req)
        {
            if (client == null)
                return TaskAsyncHelper.FromError<GetChatRoomResponse>(new ArgumentNullException("client"));

	        Uri uri = Config.GetServiceUrl().ToUriWithPath(DdGetChatRoomPath);
             
            if (req == null)
                return TaskAsyncHelper.FromError<GetChatRoomResponse>(new ArgumentNullException("req"));

			// Posts req to the full URL built above and reads the reply as a GetChatRoomResponse.
			return client.PostAsync<GetChatRoomResponse>(uri.ToString(), req);
        }

		public static Task<ChannelStateResponse> ChannelStateAsync(this IServiceClient client)
        {
            if  (client == null)
                return TaskAsyncHelper.FromError<ChannelStateResponse>(new ArgumentNullException("client"));

            Uri uri = Config.GetServiceUrl().ToUriWithPath(ChannelStatePath);
            return client.GetAsync<ChannelStateResponse>(uri.ToString());
        }
    
    }
}
