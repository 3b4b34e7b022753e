/*
 * Carries only an email address for a password reset.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class PasswordResetRequest
    {
        public string Email { get; set; }
    }
}
