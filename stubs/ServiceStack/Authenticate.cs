// Stand-in for ServiceStack (not served here): the sign-in request of the server's auth service and its response.
namespace ServiceStack
{
    [Route("/auth/{provider}")]
    public class Authenticate : IReturn<AuthenticateResponse>
    {
        public string provider { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool? RememberMe { get; set; }
    }

    /// <summary>
    /// The program reads nothing from it: the session it opens comes back as cookies, which the client keeps.
    /// </summary>
    public class AuthenticateResponse
    {
    }
}
