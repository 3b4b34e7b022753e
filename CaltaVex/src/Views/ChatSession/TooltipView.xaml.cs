using System.Windows.Controls;

namespace CaltaVex.Views.ChatSession
{
    /// <summary>
    /// Interaction logic for TooltipView.xaml
    /// </summary>
    public partial class TooltipView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this tooltip has no code-behind logic.
        /// </summary>
        public TooltipView()
        {
            InitializeComponent();
        }
    }
}
