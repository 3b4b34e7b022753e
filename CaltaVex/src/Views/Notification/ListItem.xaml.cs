using System.Windows.Controls;

namespace CaltaVex.Views.Notification
{
    /// <summary>
    /// Interaction logic for ListItem.xaml
    /// </summary>
    public partial class ListItem : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this item has no code-behind logic.
        /// </summary>
        public ListItem()
        {
            InitializeComponent();
        }
    }
}
