using System.Windows;
using System.Windows.Controls;
using CaltaVex.ViewModels;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies every keystroke into the model, since the box's password cannot be bound.
        /// </summary>
        private void PasswordBoxPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var m = DataContext as LoginViewModel;

            if (m == null) return;

            // The model does not get updated if modified on screen...need to setup manual callback
            m.PortalPassword = PasswordBoxPassword.Password;
        }

        private void LayoutRoot_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var m = DataContext as LoginViewModel;

            if (m == null) return;

            // Pushes the stored password into the box when a model arrives; this raises
            // PasswordChanged, which writes the same value back.
            PasswordBoxPassword.Password = m.PortalPassword;
        }
    }
}
