/*
 * Role-name arrays for service attributes, built from Constants. Server also admits admin, and
 * both member arrays pair the generic member role with a narrower one.
 */
namespace BrideMex.Messaging.ServiceModel
{
    public static class RolesHelper
    {
#pragma warning disable
        //Use in service attribute
        public static string[] Server = new []{ Constants.RoleAdmin, Constants.RoleServer };
        public static string[] Admin = new []{ Constants.RoleAdmin };
        public static string[] PrimaryMember = new[]{ Constants.RoleMember, Constants.RolePrimaryMember };
        public static string[] ClientMember = new[]{ Constants.RoleMember, Constants.RoleClientMember };
        public static string[] Client = new[]{ Constants.RoleClient };
#pragma warning restore
    }
}
