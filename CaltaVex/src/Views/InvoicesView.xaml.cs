using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the invoice list.
    /// </summary>
    public partial class InvoicesView : UserControl
    {
        public InvoicesView()
        {
            InitializeComponent();
        }
    }
}
