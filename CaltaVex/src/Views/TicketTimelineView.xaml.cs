using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of a ticket's timeline.
    /// </summary>
    public partial class TicketTimelineView : UserControl
    {
        public TicketTimelineView()
        {
            InitializeComponent();
        }
    }
}
