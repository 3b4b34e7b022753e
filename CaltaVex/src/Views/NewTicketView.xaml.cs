using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the new ticket form.
    /// </summary>
    public partial class NewTicketView : UserControl
    {
        public NewTicketView()
        {
            InitializeComponent();
        }
    }
}
