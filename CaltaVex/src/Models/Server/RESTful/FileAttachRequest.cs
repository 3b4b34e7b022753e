/*
 * Pairs an integer Id with a FullName string for a file attachment.
 */
namespace CaltaVex.Models.Server.RESTful
{
    public class FileAttachRequest
    {
        public int Id { get; set; }
        public string FullName { get; set; }
    }
}
