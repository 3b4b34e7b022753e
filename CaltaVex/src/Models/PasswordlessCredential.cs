/*
 * Plain pair of Email and Token strings with no validation or behaviour.
 */
namespace CaltaVex.Models {
    public class PasswordlessCredential {
        public string Email { get; set; }
        public string Token { get; set; }
    }
}
