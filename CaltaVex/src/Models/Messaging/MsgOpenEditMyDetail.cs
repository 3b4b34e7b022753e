/*
 * Empty type with no members, so only its type carries meaning.
 */
namespace CaltaVex.Models.Messaging
{
    public class MsgOpenEditMyDetail
    {
        
    }
}
