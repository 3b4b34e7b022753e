/*
 * Holds first name, last name, title and phone, with no email or AccountSid fields.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class UpdateClientInfoRespond
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Phone { get; set; }
    }
}
