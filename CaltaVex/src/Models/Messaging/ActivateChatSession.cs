/*
 * Message carrying only the ID of the chat room to activate. RoomId is null until it is set.
 */
namespace CaltaVex.Models.Messaging
{
    public class ActivateChatSession
    {
        private string _roomId;

        public string RoomId
        {
            get { return _roomId; }
            set
            {

                _roomId = value;
            }
        }
    }
}
