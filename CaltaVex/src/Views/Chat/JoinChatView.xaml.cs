using System.Windows.Controls;

namespace CaltaVex.Views.Chat
{
    /// <summary>
    /// Interaction logic for JoinChatView.xaml
    /// </summary>
    public partial class JoinChatView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public JoinChatView()
        {
            InitializeComponent();
        }
    }
}
