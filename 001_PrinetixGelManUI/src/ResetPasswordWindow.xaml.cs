using System.Windows;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for ResetPasswordWindow.xaml
    /// </summary>
    public partial class ResetPasswordWindow : Window
    {
        public UserProfileViewModel SelectedUser { get; set; }
        private UserSettingsViewModel viewModel = new UserSettingsViewModel();
        public ResetPasswordWindow()
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
       
        private void _NewPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The text box covers the password box in the same grid cell; hiding it uncovers that
            // box, and nothing here shows it again.
            _NewPasswordTextBox.Visibility = Visibility.Hidden;
            _NewPasswordBox.Focus();
        }

        private void _ConfirmPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same overlay as the new-password field.
            _ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
            _ConfirmPasswordBox.Focus();
        }
    }
}
