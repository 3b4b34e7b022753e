/*
 * Holds a panel-visibility flag that raises a property change only when the value actually
 * changes, so bindings see no redundant updates.
 */
using Caliburn.Micro;

namespace CaltaVex.ViewModels
{
    public class ChatSessionsIndicator : PropertyChangedBase
    {
        private bool _showPanel;

        public bool ShowPanel
        {
            get { return _showPanel; }
            set
            {
                if (_showPanel == value) return;
                _showPanel = value;
                NotifyOfPropertyChange(() => ShowPanel);
            }
        }
    }
}
