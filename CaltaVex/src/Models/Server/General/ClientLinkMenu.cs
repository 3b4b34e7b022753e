/*
 * Menu entry data for a client link: display name, string Id and icon.
 */
namespace CaltaVex.Models.Server.General {
    public class ClientLinkMenu {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Icon { get; set; }
    }
}
