using System.Windows;
using System.Windows.Controls;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// This control class is admins setting for creating new user and 
    /// this also provides the password changing functionality for logged in user .
    /// This control gives provision to select logged in user or create new user.
    /// The new password that are typed in select user name text box get  
    /// replaced witht the password in the password text box .
    /// Edit and save new password that is used for logging . 
    /// Edit the user full name  if not typed.
    /// This control dictates setting for user profile, user name, full name, password , confirm password, user image .
    /// This control also applies and saves user settings in the selected user name such as user phot path .
    /// This control deals with changing image path for capture image , add default image for all selected users .
    /// Auto image save path , file name with user specific extension save  date file time etc.
    /// This control is reated to different control used in the profile settings control .
    /// This control excutes profile settings by validating property.
    /// </summary>
    public partial class UserSettingsControl : UserControl, IBaseView
    {
        /// <summary>
        /// Constructor implamenting UserSettingsControl class.
        /// </summary>
        public UserSettingsControl()
        {
            // InitializeComponent creates every named field used below. Nothing may touch
            // _UserPasswordBox or the other fields before it runs.
            InitializeComponent();
        }

        /// <summary>
        /// This method is responsible for the setting datacontext
        /// </summary>
        public void SetDataContext()
        {                                 
            this.DataContext = BaseViewContext.Find<UserSettingsViewModel>(this, s => s.UserSettings);
        }

        /// <summary>
        /// This method is responsible for the setting login user name
        /// </summary>
        /// <param name="loginUser"></param>
        public void SetLoggedInUserName(string loginUser)
        {                       
            // Fills the form with the logged-in user's stored settings.
            var settings = BaseViewContext.Find<AdminSettingsViewModel>(this, s => s.Settings);
            var vm = this.DataContext as UserSettingsViewModel;
            if (settings == null || vm == null || settings.LoggedInUserProfile == null)
            {
                return;
            }
            settings.PopulateUserSettingsForm();
            // The password boxes cannot be bound, so they get the password here.
            _UserPasswordBox.Password = vm.UserPassword ?? string.Empty;
            _UserConfirmPasswordBox.Password = vm.UserPassword ?? string.Empty;
            _UserPasswordTextBox.Visibility = Visibility.Hidden;
            _UserConfirmPasswordTextBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Method r is responsible for the setting admin permission.
        /// </summary>
        /// <param name="adminPermission"></param>
        public void SetAdminPermission(string adminPermission)
        {
            // Every user edits their own settings; only an administrator creates users.
            _btnCreateUser.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }

        /// <summary>
        /// This method is responsible for getting the login user text box 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _UserPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same hint pattern as the mail settings: the "Password" TextBox covers
            // _UserPasswordBox in one Grid cell. Hidden keeps its space, so the rows below do not
            // move.
            _UserPasswordTextBox.Visibility = Visibility.Hidden;
            // Keystrokes must reach the masked box, not the visible hint text.
            _UserPasswordBox.Focus();
        }

        /// <summary>
        /// This method is responsible for getting login user password text box 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ConfirmPasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The XAML wires this handler by the name _ConfirmPasswordTextBox_GotFocus, which
            // differs from the field name. Renaming either side means updating the GotFocus
            // attribute too. Each hint hides on its own, so one can stay visible while the other
            // is hidden.
            _UserConfirmPasswordTextBox.Visibility = Visibility.Hidden;
            // Focus goes to the confirm box, which is the box compared against the first password.
            _UserConfirmPasswordBox.Focus();
        }

        /// <summary>
        /// PasswordBoxes cannot be bound, so both typed passwords are handed to the view model here.
        /// </summary>
        private void _UserPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as UserSettingsViewModel;
            if (vm != null)
            {
                vm.UserPassword = _UserPasswordBox.Password;
                vm.UserConfirmPassword = _UserConfirmPasswordBox.Password;
            }
        }
    }
}
