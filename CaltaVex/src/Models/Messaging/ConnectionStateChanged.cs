/*
 * Message carrying connection status, a state name, and whether IsConnected itself changed.
 */
namespace CaltaVex.Models.Messaging {
    public class ConnectionStateChanged {
        public bool IsConnected { get; set; }
        public string StateName { get; set; }
        public bool IsConnectedChanged { get; set; }
    }
}
