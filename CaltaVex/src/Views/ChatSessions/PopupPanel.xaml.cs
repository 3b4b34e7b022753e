using System.Windows;
using System.Windows.Controls;

namespace CaltaVex.Views.ChatSessions
{
    /// <summary>
    /// Interaction logic for PopupPanel.xaml
    /// </summary>
    public partial class PopupPanel : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this panel has no code-behind logic.
        /// </summary>
        public PopupPanel()
        {
            InitializeComponent();
        }
    }
}
