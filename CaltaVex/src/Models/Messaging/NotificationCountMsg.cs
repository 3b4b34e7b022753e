/*
 * Message carrying two notification counts, Total and Broadcast, as plain integers.
 */
namespace CaltaVex.Models.Messaging {
    public class NotificationCountMsg {
        public int Total { get; set; }
        public int Broadcast { get; set; }
    }
}
