namespace CaltaVex
{
    /// <summary>
    /// Chat message types beyond the two that BrideMex.Messaging.ServiceModel.Constants defines
    /// (MsgTypeDefault 0, MsgTypeSys 1), compared with ChatMessageToRoom.MsgType.
    /// </summary>
    public static class ChatMessageType
    {
        /// <summary>
        /// A message the server returns for a sent room message; it is published on to the
        /// chat views.
        /// </summary>
        public const int Badges = 2;

        /// <summary>
        /// A notice the client writes into its own chat document (joins, leaves, state changes);
        /// it is never sent to the server.
        /// </summary>
        public const int Info = 3;
    }
}
