/*
 * Shows the user list bound to a ManageCustomersViewModel and lets an administrator open a
 * password-reset dialog for a listed user. The view model is created once, re-initialized by each
 * SetDataContext call, and then given the logged-in name and role by the host. Only the role
 * string "Admin" enables the list.
 */
namespace Prinetix.GelMan.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using Prinetix.GelMan.ViewModels;


    /// <summary>
    /// Interaction logic for ManageCustomersView.xaml
    /// </summary>
    public partial class ManageCustomersView : UserControl, IBaseView
    {
        #region Private Members   
        /// <summary>
        /// Created in SetDataContext, which the constructor calls, so the setter methods below can
        /// rely on it existing.
        /// </summary>
        ManageCustomersViewModel manageCustomer;
        private string _loggedInUser;
        #endregion

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        public ManageCustomersView()
        {
            InitializeComponent();
            this.SetDataContext();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Set Data Context
        /// </summary>
        public void SetDataContext()
        {
            if (manageCustomer == null)
            {
                manageCustomer = new ManageCustomersViewModel();

            }
            // Initialize runs on every call, including calls that reuse an existing view model.
            manageCustomer.Initialize();
            this.UserList.DataContext = manageCustomer;
        }
        /// <summary>
        /// Set the name of the logged-in user
        /// </summary>
        /// <param name="loginUser"></param>
        public void SetLoggedInUserName(string loginUser)
        {
            _loggedInUser = loginUser;
            manageCustomer.LoggedInUser = loginUser;
        }
        /// <summary>
        /// Set the permission for user manegement for Viewer of AdminLogin
        /// </summary>
        /// <param name="adminPermission"></param>
        public void SetAdminPermission(string adminPermission)
        {
            bool checkadmin = false;
            // The role must equal "Admin" exactly; "admin", any other string and null all give
            // false.
            checkadmin = (adminPermission == "Admin") ? true : false;
            manageCustomer.IsAdmin = checkadmin;
            // Only an administrator manages the users.
            this.UserList.IsEnabled = checkadmin;

        }
        #endregion

        #region private Method
        private void ResetPassword_Click(object sender, RoutedEventArgs e)
        {
            Button resetPasswordButton = sender as Button;
            // The button's CommandParameter must hold the UserProfileViewModel of its row, or the
            // cast throws.
            UserProfileViewModel userProContext = (UserProfileViewModel)resetPasswordButton.CommandParameter;

            ResetPasswordWindow resetPassword = new ResetPasswordWindow();
            resetPassword.SelectedUser = userProContext;
            // The dialog is owned by the root visual of this view, which must be a Window;
            // ShowDialog blocks until the dialog closes.
            resetPassword.Owner = (Window)PresentationSource.FromVisual(this).RootVisual;
            resetPassword.ShowDialog();
           
        }
        #endregion

    }
}
