/*
 * Returns two flags, Result and CanCreate, plus a message string.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class AuthResponse
    {
        public bool Result { get; set; }

        public bool CanCreate { get; set; }

        public string Message { get; set; }
    }
}
