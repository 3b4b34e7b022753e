/*
 * Message object whose single flag IsActive carries the application's focus state.
 */
namespace CaltaVex.Models.Messaging {
    public class AppFocusChanged {
        public bool IsActive { get; set; }
    }
}
