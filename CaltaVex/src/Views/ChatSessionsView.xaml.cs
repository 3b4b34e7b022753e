using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for ChatSessionsView.xaml
    /// </summary>
    public partial class ChatSessionsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public ChatSessionsView()
        {
            InitializeComponent();
        }
    }
}
