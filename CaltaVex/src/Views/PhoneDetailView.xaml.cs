using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for PhoneDetailView.xaml
    /// </summary>
    public partial class PhoneDetailView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public PhoneDetailView()
        {
            InitializeComponent();
        }
    }
}
