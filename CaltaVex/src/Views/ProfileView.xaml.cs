using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the profile tab.
    /// </summary>
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }
    }
}
