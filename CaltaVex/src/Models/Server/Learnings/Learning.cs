/*
 * Plain record describing one learning item, with identifying text, a URL string and a cookie
 * value.
 */
namespace CaltaVex.Models.Server.Learnings
{
    public class Learning
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string UrlString { get; set; }

        public string Cookie { get; set; }
    }
}
