/*
 * Client record of names, title and a PhoneDetail array; Phones stays null unless assigned.
 */
using Caliburn.Micro;

namespace CaltaVex.Models.Server.General {
    public class ClientInfo {
        public ClientInfo() {
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public PhoneDetail[] Phones { get; set; }
    }
}
