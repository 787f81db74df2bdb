/*
 * Dialog for setting a new password on a user. It binds to its own UserSettingsViewModel and
 * passes the user and both typed passwords to that view model's ResetPassword. A text box over
 * each password box hides itself when focused and moves focus to the password box beneath it.
 */
using System.Windows;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for ResetPasswordWindow.xaml
    /// </summary>
    public partial class ResetPasswordWindow : Window
    {
        /// <summary>
        /// Set by the caller and passed unchanged to ResetPassword.
        /// </summary>
        public UserProfileViewModel SelectedUser { get; set; }
        private UserSettingsViewModel viewModel = new UserSettingsViewModel();
        public ResetPasswordWindow()
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
       
        private void _NewPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Once hidden, the text box is not shown again anywhere in this class.
            _NewPasswordTextBox.Visibility = Visibility.Hidden;
            _NewPasswordBox.Focus();
        }

        private void _ConfirmPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _ConfirmPasswordTextBox.Visibility = Visibility.Hidden;
            _ConfirmPasswordBox.Focus();
        }

        /// <summary>
        /// Sets the typed password on the chosen user; the window closes only when the two entries
        /// are accepted.
        /// </summary>
        private void _ApplyPassword_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ResetPassword(SelectedUser, _NewPasswordBox.Password, _ConfirmPasswordBox.Password))
            {
                // Setting DialogResult closes the window, and ShowDialog returns true to the
                // caller.
                this.DialogResult = true;
            }
            else
            {
                // The window stays open, so the user can type the passwords again.
                MessageBox.Show(this, "The passwords are empty or do not match.", "Reset Password");
            }
        }
    }
}
