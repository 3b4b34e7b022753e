using System.Windows.Controls;

namespace CaltaVex.Views.Chat
{
    /// <summary>
    /// Interaction logic for TabView.xaml
    /// </summary>
    public partial class TabView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public TabView()
        {
            InitializeComponent();
        }
    }
}
