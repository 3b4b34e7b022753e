/*
 * Looks up the Active Directory user principal of the current Windows user by security identifier,
 * returning null instead of throwing. It first asks the server named by the LOGONSERVER
 * environment variable, then, if nothing was found, the user's domain. Both lookups use the
 * directory's default naming context as the container when RootDSE can supply it. Every step
 * catches and logs its own errors, and SafeGetPrincipal catches anything left.
 */
using BrideMex.Common;
using ServiceStack.Logging;
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace CaltaVex.Common.Net
{
    public static class ActiveDirectoryAssist
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ActiveDirectoryAssist));

        public static UserPrincipal SafeGetPrincipal()
        {
            try {
                return GetPrincipal();
            }
            catch (Exception ex) {
                Log.Warn("Encounter issue to retrieve User Principal through AD", ex);
                return null;
            }
        }

        private static UserPrincipal GetPrincipal()
        {
            WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
            // User.Value is the SID string used as the identity for both lookups.
            if (currentUser == null || currentUser.User == null) return null;
            var domainContext = GetDomainContext();

            UserPrincipal userPrincipal = GetPrincipalByEnvironment(currentUser.User.Value, domainContext);

            // The domain lookup runs only when the logon-server lookup returned null, either
            // because nothing was found or because it failed and logged the error.
            userPrincipal = userPrincipal ?? GetPrincipalByActiveDirectory(currentUser.User.Value, domainContext);

            return userPrincipal;
        }

        private static UserPrincipal GetPrincipalByEnvironment(string identityValue, string domainContext)
        {
            try {
                // LOGONSERVER normally has the form "\\NAME", so the backslashes are trimmed to
                // leave a plain server name. If the variable is unset, OrEmpty turns it into an
                // empty name.
                string environmentLogonServer = Environment.GetEnvironmentVariable("logonserver").OrEmpty().Trim('\\');
                // Without a naming context the lookup searches the default container, and with one
                // it is limited to that container.
                PrincipalContext principalContext = string.IsNullOrWhiteSpace(domainContext)
                    ? new PrincipalContext(ContextType.Domain, environmentLogonServer)
                    : new PrincipalContext(ContextType.Domain, environmentLogonServer, domainContext);
                return UserPrincipal.FindByIdentity(principalContext, identityValue);
            }
            catch (Exception ex) {
                Log.Warn("Retrieve Principal by Environment Fail", ex);
                return null;
            }
        }

        private static UserPrincipal GetPrincipalByActiveDirectory(string identityValue, string domainContext)
        {
            try {
                PrincipalContext principalContext = string.IsNullOrWhiteSpace(domainContext)
                    ? new PrincipalContext(ContextType.Domain, Environment.UserDomainName)
                    : new PrincipalContext(ContextType.Domain, Environment.UserDomainName, domainContext);
                return UserPrincipal.FindByIdentity(principalContext, identityValue);
            }
            catch (Exception ex) {
                Log.Warn("Retrieve Principal by ActiveDirectory Fail", ex);
                return null;
            }
        }

        private static string GetDomainContext()
        {
            try {
                using (var rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    // The defaultNamingContext attribute gives the domain's root distinguished
                    // name. A value that is not a string gives null.
                    return rootDse.Properties["defaultNamingContext"].Value as string;
                }
            }
            catch (Exception ex) {
                Log.Warn("Retrieve DomainContext through DirectoryEntry 'LDAP://RootDSE' fail.", ex);
                return null;
            }
        }
    }
}
