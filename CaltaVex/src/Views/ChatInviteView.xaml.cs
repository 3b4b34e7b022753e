using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for ChatInviteView.xaml
    /// </summary>
    public partial class ChatInviteView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public ChatInviteView()
        {
            InitializeComponent();
        }
    }
}
