/*
 * Carries an email, a window caption, a Key string and an integer Device code for requesting a
 * token.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class PasswordlessTokenRequest
    {
        public string Email { get; set; }
        public string WindowCaption { get; set; }
        public string Key { get; set; }
        public int Device { get; set; }
    }
}
