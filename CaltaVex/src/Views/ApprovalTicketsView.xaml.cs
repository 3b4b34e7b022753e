using System.Windows.Controls;
using CaltaVex.Models;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for ApprovalTicketsView.xaml
    /// </summary>
    public partial class ApprovalTicketsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; ListBoxTickets is bound to the view model's Items in the XAML.
        /// </summary>
        public ApprovalTicketsView()
        {
            InitializeComponent();
        }
    }
}
