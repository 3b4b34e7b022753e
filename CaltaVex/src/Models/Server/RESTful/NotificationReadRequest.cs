namespace CaltaVex.Models.Server.RESTful
{
    public class NotificationReadRequest
    {
        public string Id { get; set; }

        /// <summary>
        /// Sent as an int, matching the int Type on DdNotification.
        /// </summary>
        public int Type { get; set; }

        public bool Unread { get; set; }
    }
}
