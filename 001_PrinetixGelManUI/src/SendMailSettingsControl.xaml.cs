using System.Windows;
using System.Windows.Controls;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// This control class is used to set E-Mail send settings for current user.
    /// This control is the Admin parameters setting control.
    /// This control dictates the external network setting for E-Mail support like smtp, port number, auto authentication user & password.
    /// </summary>
    public partial class SendMailSettingsControl : UserControl, IBaseView
    {
        /// <summary>
        /// Constructor implamenting SendMailSettingsControl Class.
        /// </summary>
        public SendMailSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is responsible for the setting data context
        /// </summary>
        public void SetDataContext()
        {
            var vm = BaseViewContext.Find<SendMailSettingsViewModel>(this, s => s.SendMailSettingsVM);
            this.DataContext = vm;
            // The saved password goes into the masked box, which cannot be bound.
            if (vm != null && !string.IsNullOrEmpty(vm.Password))
            {
                _AuthenticationPwdBox.Password = vm.Password;
                _AuthenticationPwdTextBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This method is responsible for the login user name
        /// </summary>
        /// <param name="loginUser"></param>
        public void SetLoggedInUserName(string loginUser)
        {
        }

        /// <summary>
        /// This method is responsible for the getting admin permission 
        /// </summary>
        /// <param name="adminPermission"></param>
        public void SetAdminPermission(string adminPermission)
        {
            this.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }

        /// <summary>
        /// This method is responsible for the setting login user password text box 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _AuthenticationPwdTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The "Password" TextBox sits over the PasswordBox in the same Grid cell as a hint.
            // Hiding it uncovers the PasswordBox, and Hidden rather than Collapsed keeps the
            // cell's size so the form does not shift.
            _AuthenticationPwdTextBox.Visibility = Visibility.Hidden;
            // Focus is passed on so typed characters go into the masked PasswordBox and not into
            // the plain-text hint.
            _AuthenticationPwdBox.Focus();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the typed password is handed to the view model here.
        /// </summary>
        private void _AuthenticationPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SendMailSettingsViewModel;
            if (vm != null)
            {
                vm.Password = _AuthenticationPwdBox.Password;
            }
        }
    }
}
