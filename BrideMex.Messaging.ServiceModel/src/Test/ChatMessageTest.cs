/*
 * Empty request on /test/chatmessage with an untyped object response.
 */
using ServiceStack;

namespace BrideMex.Messaging.ServiceModel.Test
{
    #region Service Definition
    [Route("/test/chatmessage")]
    public class ChatMessageTest : IReturn<object>
    {
    }
    #endregion
}
