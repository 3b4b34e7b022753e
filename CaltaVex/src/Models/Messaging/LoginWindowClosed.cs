/*
 * Carries a single bool Result for a closed login window. Result is false until it is set.
 */
using ServiceStack;

namespace CaltaVex.Models.Messaging
{
    public class LoginWindowClosed
    {
        private bool _result;

        public bool Result 
        {
            get { return _result; }
            set
            {
                
                _result = value;
            }
        }
    }
}
