/*
 * Carries email, Sid, token and Key strings plus a remember-me flag for validating a passwordless
 * token.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class PasswordlessValidateRequest
    {
        public string Email { get; set; }
        public string Sid { get; set; }
        public bool RememberMe { get; set; }
        public string Token { get; set; }
        public string Key { get; set; }
    }
}
