/*
 * Holds a nullable IsAvailable, so null, the default, stays distinct from an explicit false.
 */
namespace CaltaVex.Models.Messaging
{
    public class NetworkAvailable
    {
        private bool? _isAvailable;

        public bool? IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                
                _isAvailable = value;
            }
        }
    }
}
