using System.Windows.Controls;

namespace CaltaVex.Views.ChatSession
{
    /// <summary>
    /// Interaction logic for SimpleTooltipView.xaml
    /// </summary>
    public partial class SimpleTooltipView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this tooltip has no code-behind logic.
        /// </summary>
        public SimpleTooltipView()
        {
            InitializeComponent();
        }
    }
}
