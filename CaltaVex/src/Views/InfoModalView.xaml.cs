using System.Windows;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for InfoModalView.xaml
    /// </summary>
    public partial class InfoModalView : Window
    {
        /// <summary>
        /// Only loads the XAML; this window has no code-behind logic.
        /// </summary>
        public InfoModalView()
        {
            InitializeComponent();
        }
    }
}
