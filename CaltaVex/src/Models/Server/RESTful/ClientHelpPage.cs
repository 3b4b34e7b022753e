/*
 * Pairs a URL string with an AutoDisabled flag.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class ClientHelpPage
    {
        public string Url { get; set; }
        public bool AutoDisabled { get; set; }
    }
}
