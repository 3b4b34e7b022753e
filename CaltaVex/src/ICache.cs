using System.Net;

namespace CaltaVex
{
    /// <summary>
    /// Process-wide in-memory state shared by the service clients and the chat view models.
    /// </summary>
    public interface ICache
    {
        /// <summary>
        /// The one cookie container that every service client shares.
        /// </summary>
        CookieContainer Cookies { get; }

        bool Authenticated { get; set; }

        bool GetRoomUsersRetrieved(string roomId);
        void SetRoomUsersRetrieved(string roomId);
        void RemoveRoomUsersRetrieved(string roomId);

        bool GetSubRoomsRefreshed();
        void SetSubRoomsRefreshed();
        void RemoveSubRoomsRefreshed();
    }
}
