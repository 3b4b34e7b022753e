/*
 * Opens the settings context menu just below the settings button when that button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for NotificationsView.xaml
    /// </summary>
    public partial class NotificationsView : UserControl
    {
        public NotificationsView()
        {
            InitializeComponent();
        }

        private void OnSettingsClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // The target and placement are set before IsOpen, so the menu opens already anchored
            // to the button.
            SettingsMenu.PlacementTarget = SettingsBtn;
            SettingsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            SettingsMenu.IsOpen = true;
        }
    }
}
