/*
 * Message object carrying only a Key string, with no behaviour.
 */
namespace CaltaVex.Models.Messaging {
    public class AddNoteForKey {
        public string Key { get; set; }
    }
}
