/*
 * Carries a contact's first and last name, title, email and phone, plus an AccountSid string, all
 * as plain strings.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class CreateContactBySidRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string AccountSid { get; set; }
        public string Phone { get; set; }
    }
}
