/*
 * Request data flagging an entity by integer id with a note.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class FlagRequest
    {
        public int EntityId { get; set; }

        public string Note { get; set; }
    }
}
