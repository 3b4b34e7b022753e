using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the chat queue bar.
    /// </summary>
    public partial class RequestChatView : UserControl
    {
        public RequestChatView()
        {
            InitializeComponent();
        }
    }
}
