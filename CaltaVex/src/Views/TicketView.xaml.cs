using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of a ticket's detail.
    /// </summary>
    public partial class TicketView : UserControl
    {
        public TicketView()
        {
            InitializeComponent();
        }
    }
}
