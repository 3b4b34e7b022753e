using System;
using System.Net;

namespace CaltaVex.Classes.Cache
{
    /// <summary>
    /// Keeps the shared cookie container, the authenticated flag and the chat refresh marks in a
    /// MemoryCacheClient.
    /// </summary>
    public class MemCache : ICache
    {
        private const string KeyCookies = "cookies";
        private const string KeyAuthenticated = "authenticated";
        private const string KeySubRoomsRefreshed = "chat:subrooms:refreshed";
        private const string KeyRoomUsersRetrievedFormat = "chat:room:{0}:users";

        /// <summary>
        /// Shorter than the 15 minute subscription refresh timer of ChatSessionsViewModel, so a
        /// refresh made by that timer never makes it skip its following tick; a refresh made in
        /// between skips at most one tick.
        /// </summary>
        private static readonly TimeSpan SubRoomsRefreshedExpiry = TimeSpan.FromMinutes(10);

        private readonly MemoryCacheClient _client;

        public MemCache(MemoryCacheClient client)
        {
            _client = client;
            _client.Set(KeyCookies, new CookieContainer());
        }

        public CookieContainer Cookies
        {
            get { return _client.Get<CookieContainer>(KeyCookies); }
        }

        public bool Authenticated
        {
            get { return _client.Get<bool>(KeyAuthenticated); }
            set { _client.Set(KeyAuthenticated, value); }
        }

        public bool GetRoomUsersRetrieved(string roomId)
        {
            return _client.Get<bool>(string.Format(KeyRoomUsersRetrievedFormat, roomId));
        }

        public void SetRoomUsersRetrieved(string roomId)
        {
            _client.Set(string.Format(KeyRoomUsersRetrievedFormat, roomId), true);
        }

        public void RemoveRoomUsersRetrieved(string roomId)
        {
            _client.Remove(string.Format(KeyRoomUsersRetrievedFormat, roomId));
        }

        public bool GetSubRoomsRefreshed()
        {
            return _client.Get<bool>(KeySubRoomsRefreshed);
        }

        public void SetSubRoomsRefreshed()
        {
            _client.Set(KeySubRoomsRefreshed, true, SubRoomsRefreshedExpiry);
        }

        public void RemoveSubRoomsRefreshed()
        {
            _client.Remove(KeySubRoomsRefreshed);
        }
    }
}
