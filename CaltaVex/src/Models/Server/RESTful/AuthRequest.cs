/*
 * Carries a user name, password and remember-me flag as one request.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class AuthRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}
