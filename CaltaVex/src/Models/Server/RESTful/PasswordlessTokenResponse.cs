/*
 * Reports whether the token was sent, with a message string.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class PasswordlessTokenResponse
    {
        public bool Sent { get; set; }
        public string Message { get; set; }
    }
}
