/*
 * Carries only a boolean result for creating a contact by sid.
 */
namespace CaltaVex.Models.Server.RESTful
{
	public class CreateContactBySidResponse
	{
		public bool Result { get; set; }
	}
}
