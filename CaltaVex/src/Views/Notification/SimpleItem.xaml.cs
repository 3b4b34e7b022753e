using System.Windows.Controls;

namespace CaltaVex.Views.Notification
{
    /// <summary>
    /// Interaction logic for SimpleItem.xaml
    /// </summary>
    public partial class SimpleItem : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this item has no code-behind logic.
        /// </summary>
        public SimpleItem()
        {
            InitializeComponent();
        }
    }
}
