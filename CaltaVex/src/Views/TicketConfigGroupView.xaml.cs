using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of a group of ticket types.
    /// </summary>
    public partial class TicketConfigGroupView : UserControl
    {
        public TicketConfigGroupView()
        {
            InitializeComponent();
        }
    }
}
