/*
 * Holds a user's directory details, filled only through UpdateProfile because every setter is
 * private. A null principal sets just the status to NoActiveDirectory and leaves any earlier name,
 * title, email, SID and phone in place. A non-null one overwrites all six fields and marks
 * HaveActiveDirectory.
 */
using System.Security.Principal;
using CaltaVex.Classes;

namespace CaltaVex.Models {
    public class ActiveDirectoryProfile  {
        public string GivenName { get; private set; }
        public string Surname { get; private set; }
        public string Title { get; private set; }
        public string EmailAddress { get; private set; }
        public SecurityIdentifier Sid { get; private set; }
        public string Phone { get; private set; }
        public ActiveDirectoryStatus ActiveDirectoryStatus { get; private set; }

        internal void UpdateProfile( System.DirectoryServices.AccountManagement.UserPrincipal userPrincipal ) {
            if( userPrincipal == null ) {
                ActiveDirectoryStatus = ActiveDirectoryStatus.NoActiveDirectory;
            } else {
                GivenName = userPrincipal.GivenName;
                Surname = userPrincipal.Surname;
                // Title comes through GetTitle rather than a property, since UserPrincipal exposes
                // none for it.
                Title = userPrincipal.GetTitle();
                EmailAddress = userPrincipal.EmailAddress;
                Sid = userPrincipal.Sid;
                Phone = userPrincipal.VoiceTelephoneNumber;
                ActiveDirectoryStatus = ActiveDirectoryStatus.HaveActiveDirectory;
            }
        }
    }
}
