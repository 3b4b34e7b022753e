/*
 * Holds a WPF WindowState in OriginalState. Until it is set, it reads Normal, the enum's default
 * value.
 */
using System.Windows;

namespace CaltaVex.Models.Messaging
{
    public class SetupOriginWindowState
    {
        private WindowState _originalState;

        public WindowState OriginalState
        {
            get { return _originalState; }
            set
            {
                

                _originalState = value;
            }
        }
    }
}
