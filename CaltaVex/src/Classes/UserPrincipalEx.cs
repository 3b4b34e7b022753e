using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace CaltaVex.Classes
{
    public static class UserPrincipalEx
    {
        /// <summary>
        /// Reads the Active Directory "title" (job title) attribute, which UserPrincipal does not
        /// expose; null when the account has none.
        /// </summary>
        public static string GetTitle(this UserPrincipal principal)
        {
            var entry = principal.GetUnderlyingObject() as DirectoryEntry;
            if (entry == null) return null;
            return entry.Properties["title"].Value as string;
        }
    }
}
