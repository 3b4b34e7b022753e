using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using CaltaVex.Controls;

namespace CaltaVex.Models.Chat
{
    /// <summary>
    /// A chat view that shows a room's messages in a chat document.
    /// </summary>
    public interface IChatDocView
    {
        bool IsAtTop();
        void AddChatMessage(ChatMessageToRoom message);
        void AddSystemMessage(ChatMessageToRoom message, BroadcastLink tokenLink);
        void AddHistory(ChatRoomMessages messages);
        void ClearChatDocument();
    }
}
