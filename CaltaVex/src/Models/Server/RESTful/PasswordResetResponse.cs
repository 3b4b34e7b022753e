/*
 * Response type with no members, so it carries no data.
 */
namespace CaltaVex.Models.Server.RESTful
{
  public class PasswordResetResponse
  {
  }
}
