/*
 * Wraps a single client info object for an update request.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class UpdateClientInfoRequest
	{
		public Server.General.ClientInfo Info { get; set; }
	}
}
