using BrideMex.Messaging.ServiceModel.Types;

namespace BrideMex.Messaging.ServiceModel
{
    /// <summary>
    /// Common interface for performance counter that contain header with duration property.
    /// </summary>
    public interface IPerformanceCounter
    {
        /// <summary>
        /// Timing in ms.
        /// </summary>
        /// <value>The duration.</value>
        double Duration { get; set; }
    }

    /// <summary>
    /// Implemented by ClientJoinChat, so code handling joins can work through this interface.
    /// </summary>
    public interface IUserJoinChat
    {
        string RoomId { get; set; }

        User User { get; set; }

        /// <summary>
        /// Normal, Support, Session, Interview
        /// </summary>
        /// <value>The type.</value>
        string Type { get; set; }

        /// <summary>
        /// Last party action id
        /// </summary>
        /// <value>The type identifier.</value>
        int TypeId { get; set; }
    }

    /// <summary>
    /// Selector and receiver name are read from the DTO itself when it is pushed as a server event.
    /// </summary>
    public interface IServerEventDto
    {
        string GetSelector();

        string GetReceiverName();
    }

    /// <summary>
    /// Queue fields shared by responses that can report a waiting position.
    /// </summary>
    public interface IQueueState
    {
        bool InQueue { get; set; }

        int QueuePosition { get; set; }

        int TotalInQueue { get; set; }
    }
}
