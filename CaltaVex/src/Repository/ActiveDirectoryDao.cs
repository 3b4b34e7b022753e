/*
 * Keeps a single ActiveDirectoryProfile and fills it from ActiveDirectoryAssist.SafeGetPrincipal
 * while its status is still Initial. Reading ActiveDirectoryUser does the fill synchronously on
 * first use, and InitializeAsync does it on a background task.
 */
using System.Threading.Tasks;
using CaltaVex.Common.Net;
using CaltaVex.Models;
using BrideMex.Common;

namespace CaltaVex.Repository
{
    public class ActiveDirectoryDao
    {
        private readonly ActiveDirectoryProfile _userProfile = new ActiveDirectoryProfile();
        public ActiveDirectoryProfile ActiveDirectoryUser { get { return GetActiveDirectoryProfile();} }

        private ActiveDirectoryProfile GetActiveDirectoryProfile()
        {
            if (_userProfile.ActiveDirectoryStatus != ActiveDirectoryStatus.Initial)
                return _userProfile;

            _userProfile.UpdateProfile(ActiveDirectoryAssist.SafeGetPrincipal());
            return _userProfile;
        }
        
        public Task InitializeAsync()
        {
            // Once the status has left Initial no new lookup is started and TaskAsyncHelper.Empty
            // is returned.
            if (_userProfile.ActiveDirectoryStatus == ActiveDirectoryStatus.Initial)
                return Task.Factory.StartNew(() => _userProfile.UpdateProfile(ActiveDirectoryAssist.SafeGetPrincipal()));
            return TaskAsyncHelper.Empty;
        }
    }
}
