/*
 * Holds one flag, IsUserActive, which reads false until it is set.
 */
namespace CaltaVex.Models.Messaging
{
    public class IdleCheckResult
    {
        private bool _isUserActive;

        public bool IsUserActive
        {
            get { return _isUserActive; }
            set
            {
                
                _isUserActive = value;
            }
        }
    }
}
