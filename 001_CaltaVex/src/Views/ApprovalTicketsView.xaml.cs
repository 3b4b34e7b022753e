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
        /// Only loads the XAML; ListBoxTickets is bound by name through Caliburn.Micro conventions.
        /// </summary>
        public ApprovalTicketsView()
        {
            InitializeComponent();
        }
    }
}
